// MelnoLia.Controls page script: the global functions the components call by name through IJSRuntime.
// Load it after Radzen.Blazor.js: <script src="_content/MelnoLia.Controls/melnolia.js"></script>

// ThemeToggle: the page theme is the data-theme attribute of the root element, kept in localStorage.
window.MelnoLiaTheme = {
    isDark: () => document.documentElement.getAttribute('data-theme') === 'dark',
    setTheme: theme => {
        document.documentElement.setAttribute('data-theme', theme);
        localStorage.setItem('melnolia-theme', theme);
    }
};
(() => {
    const saved = localStorage.getItem('melnolia-theme');
    if (saved) document.documentElement.setAttribute('data-theme', saved);
})();

// DataGrid's Export: saves base64 content as a file with the given name.
window.melnoLiaDownloadFile = (fileName, contentType, base64) => {
    const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
    const url = URL.createObjectURL(new Blob([bytes], { type: contentType }));
    const link = document.createElement('a');
    link.href = url;
    link.download = fileName;
    link.click();
    URL.revokeObjectURL(url);
};

// SsAgentPanel: keeps the newest message in view.
window.melnoLiaScrollToBottom = element => {
    if (element) element.scrollTop = element.scrollHeight;
};
