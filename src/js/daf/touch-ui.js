window.touchUI = { settings: __settings };
