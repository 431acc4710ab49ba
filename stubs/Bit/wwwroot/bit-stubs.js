// Stand-in script for the Bit.BlazorUI/Bit.Butil stand-ins: key listening and media queries.
window.bitStubs = {
    listeners: {},
    subscribeKey(ref, id, code, alt, ctrl, meta, shift, preventDefault, stopPropagation, repeat) {
        const listener = e => {
            if (e.code !== code || e.altKey !== alt || e.ctrlKey !== ctrl || e.metaKey !== meta || e.shiftKey !== shift) return;
            if (e.repeat && !repeat) return;
            if (preventDefault) e.preventDefault();
            if (stopPropagation) e.stopPropagation();
            ref.invokeMethodAsync('OnKey');
        };
        this.listeners[id] = listener;
        document.addEventListener('keydown', listener);
    },
    unsubscribeKey(id) {
        document.removeEventListener('keydown', this.listeners[id]);
        delete this.listeners[id];
    },
    matchMedia(query) { return window.matchMedia(query).matches; },
    scrollToStart(element) { if (element) element.scrollTop = 0; }
};
