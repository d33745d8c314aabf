// Loads an organisation's font faces and applies a family to an element (used by MainLayout).
export async function downloadFont(familyName, fileUrl, style, weight) {
    const descriptors = { weight: String(weight) };
    if (style) {
        descriptors.style = style.toLowerCase();
    }
    const font = new FontFace(familyName, `url(${fileUrl})`, descriptors);
    document.fonts.add(await font.load());
}

export function applyFontFamily(familyName, elementId) {
    document.getElementById(elementId).style.fontFamily = `"${familyName}", sans-serif`;
}
