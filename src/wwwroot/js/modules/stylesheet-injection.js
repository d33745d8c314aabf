// Adds and removes <link rel="stylesheet"> elements in the document head (used by MainLayout).
export function injectStylesheetIntoHead(url) {
    const link = document.createElement("link");
    link.rel = "stylesheet";
    link.href = url;
    document.head.appendChild(link);
}

export function removeStylesheetFromHead(url) {
    document.head.querySelectorAll(`link[rel="stylesheet"][href="${url}"]`).forEach(link => link.remove());
}
