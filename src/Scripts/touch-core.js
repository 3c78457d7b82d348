window.touchCore = { version: 1 };
