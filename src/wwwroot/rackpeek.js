// Browser helpers the Razor components call through IJSRuntime. Served at
// _content/Shared.Rcl/rackpeek.js; mermaid (lib/mermaid/mermaid.min.js) is loaded before it.

// DocsHomePage: scrolls to a heading id taken from the URL fragment.
window.scrollToAnchor = function (id) {
    if (!id) return;
    let el = document.getElementById(id);
    if (!el) {
        try { el = document.getElementById(decodeURIComponent(id)); } catch { /* not encoded */ }
    }
    if (el) el.scrollIntoView({ behavior: "smooth", block: "start" });
};

window.rackpeekGraph = (function () {
    let initialized = false;
    let renderCount = 0;
    // The latest render per host id; an older render that finishes later is dropped.
    const latest = {};

    function ensureMermaid() {
        if (typeof mermaid === "undefined") throw new Error("mermaid is not loaded");
        if (!initialized) {
            mermaid.initialize({
                startOnLoad: false,
                theme: "dark",
                securityLevel: "strict",
                // SVG text instead of HTML labels keeps the diagram exportable to PNG.
                htmlLabels: false,
                flowchart: { htmlLabels: false },
                suppressErrorRendering: true
            });
            initialized = true;
        }
        return mermaid;
    }

    // GraphView: renders Mermaid source into the element with the given id.
    async function render(id, source) {
        const host = document.getElementById(id);
        if (!host) return;
        const token = ++renderCount;
        latest[id] = token;
        if (!source || !source.trim()) {
            host.innerHTML = "";
            return;
        }
        try {
            // The SVG gets its own id: mermaid removes any element already holding the id it renders to.
            const { svg } = await ensureMermaid().render(`${id}-svg-${token}`, source);
            if (latest[id] === token) host.innerHTML = svg;
        } catch (err) {
            if (latest[id] !== token) return;
            const message = document.createElement("pre");
            message.className = "text-red-400 text-sm p-3 whitespace-pre-wrap";
            message.textContent = "Diagram error: " + (err && err.message ? err.message : err);
            host.replaceChildren(message);
        }
    }

    function download(blob, fileName) {
        const url = URL.createObjectURL(blob);
        const a = document.createElement("a");
        a.href = url;
        a.download = fileName;
        document.body.appendChild(a);
        a.click();
        a.remove();
        setTimeout(() => URL.revokeObjectURL(url), 1000);
    }

    // VisualisePage: saves text (the Mermaid source) as a file.
    function downloadText(text, fileName, mime) {
        download(new Blob([text ?? ""], { type: mime || "text/plain" }), fileName);
    }

    // VisualisePage: draws the SVG rendered inside hostId on a canvas filled with background,
    // scale times its natural size, and saves it as a PNG.
    async function downloadPng(hostId, fileName, background, scale) {
        const host = document.getElementById(hostId);
        const svg = host && host.querySelector("svg");
        if (!svg) throw new Error("no rendered diagram in #" + hostId);

        const box = svg.viewBox && svg.viewBox.baseVal;
        const rect = svg.getBoundingClientRect();
        const width = box && box.width ? box.width : rect.width;
        const height = box && box.height ? box.height : rect.height;
        const factor = scale > 0 ? scale : 1;

        const clone = svg.cloneNode(true);
        clone.setAttribute("xmlns", "http://www.w3.org/2000/svg");
        clone.setAttribute("width", width);
        clone.setAttribute("height", height);
        clone.style.maxWidth = "none";
        const xml = new XMLSerializer().serializeToString(clone);

        const img = new Image();
        await new Promise((resolve, reject) => {
            img.onload = resolve;
            img.onerror = () => reject(new Error("the diagram could not be drawn"));
            img.src = "data:image/svg+xml;charset=utf-8," + encodeURIComponent(xml);
        });

        const canvas = document.createElement("canvas");
        canvas.width = Math.ceil(width * factor);
        canvas.height = Math.ceil(height * factor);
        const ctx = canvas.getContext("2d");
        ctx.fillStyle = background || "#ffffff";
        ctx.fillRect(0, 0, canvas.width, canvas.height);
        ctx.drawImage(img, 0, 0, canvas.width, canvas.height);

        const blob = await new Promise(resolve => canvas.toBlob(resolve, "image/png"));
        download(blob, fileName);
    }

    return { render, downloadPng, downloadText };
})();
