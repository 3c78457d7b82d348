document.title = __settings.appName;
