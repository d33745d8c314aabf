// Functions behind ABLEWeb.Services.JSHelperService, one per C# method.
window.jsHelper = {
    goBack: () => history.back(),
    refresh: () => location.reload(),
    resetForm: (formId) => document.getElementById(formId).reset(),
    // The frame starts at about:blank; replacing its location keeps the load out of the history.
    replaceIFrameContent: (iFrameId, contentUrl) => document.getElementById(iFrameId).contentWindow.location.replace(contentUrl),
    navigateToAbsoluteUrl: (url, newTab) => newTab ? window.open(url, "_blank") : location.assign(url),
    toggleClass: (elementId, className) => document.getElementById(elementId).classList.toggle(className),
    setAnchorTagTargets: (parentElementId, target) =>
        document.querySelectorAll(`#${parentElementId} a`).forEach(a => a.target = target),
    getDefaultFontSize: () => getComputedStyle(document.documentElement).fontSize,
    // Shrinks the text one pixel at a time until it no longer overflows its box.
    fitText: (elementId, minFontSizePx, maxFontSizePx) => {
        const element = document.getElementById(elementId);
        if (!element) return;
        let size = maxFontSizePx ?? parseFloat(getComputedStyle(element).fontSize);
        const min = minFontSizePx ?? 8;
        element.style.fontSize = size + "px";
        while (size > min && (element.scrollHeight > element.clientHeight || element.scrollWidth > element.clientWidth)) {
            element.style.fontSize = --size + "px";
        }
    },
    slideUp: (elementId, durationMs) => {
        const element = document.getElementById(elementId);
        element.style.overflow = "hidden";
        element.style.height = element.offsetHeight + "px";
        element.style.transition = `height ${durationMs}ms`;
        requestAnimationFrame(() => element.style.height = "0");
        setTimeout(() => element.style.display = "none", durationMs);
    },
    hide: (elementId) => document.getElementById(elementId).style.display = "none",
    openEmailClient: (email, subject) =>
        location.assign(`mailto:${email}` + (subject ? `?subject=${encodeURIComponent(subject)}` : "")),
    downloadFile: (url) => {
        const anchor = document.createElement("a");
        anchor.href = url;
        anchor.download = "";
        anchor.target = "_blank";
        anchor.click();
    },
    showFullScreen: (elementId, showControls) =>
        document.getElementById(elementId).requestFullscreen({ navigationUI: showControls ? "show" : "hide" })
};

// Called once by App after its first render. No .NET code handles window resizes, so there is
// nothing to register.
window.registerDotNetWindowResizeEvent = () => { };
