using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ApplicationConfig;
using Document_Viewer.Common;
using Document_Viewer.Models;
using DocumentOprations.Models;
using DocumentOprations.Services;
using DocumentOprations.ViewModels;
using System.Windows.Navigation;
using System.Xml.Linq;
using LicenseApi;
using System.Windows.Markup;
using Aspose.Pdf;
namespace DocumentOprations.Views
{
    public partial class MainWindow : Window
    {
        private ToolVersion m_ToolVersion;
        private LicenseController m_licenseController = null;
        private ITool m_ToolConfiguration = GetObject.GetToolObject();
        private MainViewModel _mainViewModel;
        private readonly LogGenerator _logger;
        public ObservableCollection<FileItem> Files { get; set; }
        private double _previewScale = 1.0;

        // ==== Lazy loading state (PDF only) ====
        private const int PdfInitialBatchSize = 12;   // pages rendered up front
        private const int PdfNextBatchSize    = 9;    // pages rendered per scroll trigger
        private const int PdfPreviewDpi       = 110;

        // Raster (PDF pages, page-lazy).
        private Aspose.Pdf.Document _activePdfDoc;
        private int _lazyPageCursor;       // pages rendered so far (monotonic)
        private int _lazyTotalPages;
        private string _lazyTempDir;
        private string _lazyDocKind = "";  // "pdf"
        private volatile bool _isLoadingNextBatch;
        private readonly SemaphoreSlim _lazyPageLock = new SemaphoreSlim(1, 1);

        // ==== Excel per-sheet lazy loading ====
        private string _excelTempDir;
        private readonly HashSet<int> _renderedSheets = new();

        // ==== Navigation signal ====
        // Completed by the permanent LoadCompleted handler (PreviewBrowser_LoadCompleted).
        private TaskCompletionSource<bool> _navTcs;

        // ==== Preview cancellation ====
        // Created fresh per selection-changed event; any still-running async
        // file-open work is cancelled the moment a newer event fires.
        private CancellationTokenSource _previewCts = new();

        private readonly HashSet<string> _supportedExtensions =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "pdf" };
        private bool _skipWarning = false;

        // Temporary directories created for this preview session.
        private readonly List<string> _tempFiles = new();


        public MainWindow(ObservableCollection<FileItem>  files)
        {
            try
            {
                InitializeComponent();
                m_licenseController =
                                     new LicenseController(
                                     (int)GetObject.GetToolObject().GetToolIndex(),
                                     GetObject.GetToolObject().GetToolName()
                                                    );
                _logger = new LogGenerator("mainwindow");
                _logger.WriteLog($"[INFO]:Application Started");

                // A null argument falls back to the session's previous list and then to an empty
                // one. The chosen list is stored back, so later windows see the same collection.
                Files = files ?? AppSessionState.SelectedFiles ?? new ObservableCollection<FileItem>();

                AppSessionState.SelectedFiles = Files;

                m_ToolVersion = LicenseHelper.GetCurrentToolVersion(15);

                // The view model receives the raw argument, which may be null, not the resolved
                // Files.
                DataContext = new MainViewModel(files, m_ToolVersion);

                PreviewBrowser.LoadCompleted += PreviewBrowser_LoadCompleted;
                PreviewBrowser.ObjectForScripting = new PreviewScriptBridge(this);
                SuppressScriptErrors(PreviewBrowser);
                Loaded += MainWindow_Loaded;
            }
            catch (Exception ex)
            {
                _logger?.WriteLog($"MainWindow Error: {ex}");
                throw;
            }
        }
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Wait for the window to fully render before walking the
                // visual tree to select the first item.
                await Task.Delay(50);

                // Setting SelectedItem raises SelectionChanged, which starts the preview of the
                // first file.
                if (Files.Count > 0)
                {
                    FilesListView.SelectedItem = Files[0];
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"MainWindow_Loaded Exception: {ex}");
            }
        }



        // Produces a small self-contained HTML string that is fed through
        // NavigateToString.
        private static string CreateErrorHtml(string message)
        {
            return $@"
<!DOCTYPE html>
<html>
<head>
<meta charset='utf-8'/>
<style>
body{{
    font-family:Segoe UI;
    display:flex;
    justify-content:center;
    align-items:center;
    height:100vh;
    background:#f7f7f7;
    margin:0;
}}
.box{{
    background:white;
    padding:30px;
    border-radius:10px;
    box-shadow:0 2px 10px rgba(0,0,0,.15);
    max-width:500px;
    text-align:center;
}}
h2{{color:#c62828;}}
p{{color:#555;}}
</style>
</head>
<body>
<div class='box'>
<h2>Preview Not Available</h2>
<p>{WebUtility.HtmlEncode(message)}</p>
</div>
</body>
</html>";
        }

        // Shows the given HTML in the preview browser.
        private void RenderHtmlInBrowser(string html)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(html))
                    throw new InvalidOperationException("Document produced no preview content.");

                PreviewBrowser.NavigateToString(html);

                PreviewPlaceholder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"RenderHtmlInBrowser Error: {ex}");
            }
        }

        // Replaces the in-XAML WebBrowser with a completely fresh instance.
        // Loading a new preview into the EXISTING browser reuses the same ActiveX
        // document object, whose message pump can still be dead from a previously
        // loaded large document. A brand new COM object has no such history and
        // always behaves like a clean, first-time load.
        private void RecreatePreviewBrowser()
        {
            try
            {
                // If the browser is not hosted in a Panel, it cannot be swapped in place, so the
                // existing instance is kept.
                if (PreviewBrowser.Parent is not Panel panel)
                    return;

                int index = panel.Children.IndexOf(PreviewBrowser);

                // Detach event handlers FIRST so the old dying browser can't fire
                // LoadCompleted into state we're about to reset.
                PreviewBrowser.LoadCompleted -= PreviewBrowser_LoadCompleted;

                panel.Children.Remove(PreviewBrowser);

                var fresh = new WebBrowser();

                // Inserting at the old index keeps the new browser behind PreviewPlaceholder in
                // z-order, because both share the same Grid cell.
                panel.Children.Insert(index, fresh);

                // Assigning to the generated field redirects every later PreviewBrowser reference
                // to the new instance. The old instance is no longer referenced by this window.
                PreviewBrowser = fresh;

                // Re-attach to the NEW instance - without this, calls to
                // window.external from the new page have no bridge.
                PreviewBrowser.LoadCompleted += PreviewBrowser_LoadCompleted;
                PreviewBrowser.ObjectForScripting = new PreviewScriptBridge(this);
                SuppressScriptErrors(PreviewBrowser);
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"RecreatePreviewBrowser Error: {ex}");
            }
        }

        // Suppresses the "Script error in the JScript engine" prompt dialog
        // that can pop up after the fact for preview HTML containing bundled
        // third-party scripts. The flag has to be set at the WebBrowser ActiveX
        // host level: the WebBrowser control exposes its underlying ActiveX
        // object through the private `_axIWebBrowser2` field, and setting
        // IWebBrowser2.Silent = true tells that host to suppress script
        // error dialogs entirely.
        private static void SuppressScriptErrors(WebBrowser browser)
        {
            try
            {
                // The lookup is by name through reflection. If the field does not exist in the
                // running WPF version, fi is null and suppression is silently skipped.
                FieldInfo fi = typeof(WebBrowser).GetField(
                    "_axIWebBrowser2",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                if (fi == null)
                    return;

                object axObject = fi.GetValue(browser);
                if (axObject == null)
                    return;

                axObject.GetType().InvokeMember(
                    "Silent",
                    BindingFlags.SetProperty,
                    null,
                    axObject,
                    new object[] { true });
            }
            catch (Exception )
            {
                // Silent suppression is a best-effort safety net; failure here
                // shouldn't block preview from working at all.
            }
        }

        // ---------- ZOOM JS INJECTION ----------
        // Applies the current preview scale to an HTML document as a CSS zoom.
        private string InjectZoomIntoHtml(string html)
        {
            try
            {
                // The cast truncates the value, so for example a scale of 1.255 gives zoom 125.
                int zoom = (int)(_previewScale * 100);

                string zoomStyle = $"zoom:{zoom}%;-ms-zoom:{zoom}%;transform-origin:0 0;";

                string lower = html.ToLowerInvariant();

                // The check is a case-insensitive containment test. A "<body" appearing anywhere,
                // even inside text, selects this branch.
                if (lower.Contains("<body"))
                {
                    // Preserve existing body attributes (e.g. onload) by only
                    // inserting after the opening '<body' tag instead of replacing
                    // the entire tag.
                    return Regex.Replace(html, @"(?i)<body([^>]*)>", m =>
                        $"<body{m.Groups[1].Value} style=\"{zoomStyle}\">",
                        RegexOptions.Singleline);
                }

                if (lower.Contains("<head"))
                {
                    return Regex.Replace(html,
                        @"(?i)<head[^>]*>",
                        m => m.Value +
                             "<style>html,body{height:100%;margin:0;padding:0;}" +
                             $"body{{{zoomStyle}}}</style>",
                        RegexOptions.Singleline);
                }

                return
                    "<html><head><meta charset='utf-8'/>" +
                    "<style>html,body{height:100%;margin:0;padding:0;}" +
                    $"body{{{zoomStyle}}}</style>" +
                    $"</head><body>{html}</body></html>";
            }
            catch
            {
                // On any failure the HTML is returned unzoomed rather than dropping the preview.
                return html;
            }
        }

        private void DisposeLazyDocState()
        {
            try { _activePdfDoc?.Dispose(); } catch { _logger.WriteLog("DisposeLazyDocState Error: Failed to dispose active PDF document."); }
            _activePdfDoc = null;
            _lazyPageCursor = 0;
            _lazyTotalPages = 0;
            _lazyDocKind = "";
        }

        private async void FilesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cancel any in-flight preview/load from the previously selected file
            // before starting work for this one.
            _previewCts.Cancel();
            _previewCts.Dispose();
            _previewCts = new CancellationTokenSource();
            CancellationToken token = _previewCts.Token;

            // The document is disposed before the browser is recreated and the new file is read,
            // so a batch still in progress for the previous file finds a null document once it
            // gets the lock.
            DisposeLazyDocState();

            // Recreated, not reset-in-place: an in-place navigation on the
            // EXISTING browser reuses the same ActiveX document object, whose message
            // pump can stay wedged from a previously loaded large document.
            RecreatePreviewBrowser();

            object selectedItem = FilesListView.SelectedItem;
            if (selectedItem is not FileItem fileItem) return;

            string path = fileItem.FilePath;
            string password = fileItem.Password;

            FileInfo fi = new FileInfo(path);

            // The content-based detection result takes priority. The file-name extension is only
            // the fallback, and if both are empty, ext ends up as an empty string, which the
            // supported set rejects.
            string detectedExt = await Task.Run(() =>
                MimeDetectionService.DetectFileExtension(path));

            string ext =
                !string.IsNullOrEmpty(detectedExt)
                    ? detectedExt.TrimStart('.').ToLowerInvariant()
                    : Path.GetExtension(path)?.TrimStart('.').ToLowerInvariant()
                      ?? string.Empty;

            // Only "pdf" is in the supported set, so the plain-text fallback branch below is not
            // reached with the current set.
            if (!_supportedExtensions.Contains(ext))
            {
                PreviewBrowser.NavigateToString(@"
                <html><body style='background:#1e1e1e;color:white;font-family:Segoe UI;
                    display:flex;justify-content:center;align-items:center;height:100vh;margin:0;'>
                    <div style='text-align:center;'>
                        <h2>Preview Not Supported</h2>
                        <p>." + WebUtility.HtmlEncode(ext) + @" files are currently not supported.</p>
                    </div>
                </body></html>");

                PreviewPlaceholder.Visibility = Visibility.Collapsed;

                return;
            }

            PreviewPlaceholder.Visibility = Visibility.Collapsed;

            try
            {
                // PDF: per-PAGE lazy raster (each page rendered to a PNG on demand
                // as the user scrolls).
                if (ext == "pdf")
                {
                    await LoadPdfPreviewLazyAsync(path, password, token);
                }
                else
                {
                    await LoadPlainFallbackPreviewAsync(path, token);
                }
            }
            catch (OperationCanceledException)
            {
                // A newer preview request cancelled this one - expected, not an error.
                _logger.WriteLog("Preview operation was canceled.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                  "Preview failed: " + ex.Message,
                   GetObject.GetToolObject().GetToolName(),
                  MessageBoxButton.OK,
                  MessageBoxImage.Error);
                _logger.WriteLog($"FilesListView_SelectionChanged Error: {ex}");
            }
        }

        // ================= PDF: PER-PAGE LAZY RENDERING =================
        private async Task LoadPdfPreviewLazyAsync(string path, string password, CancellationToken token)
        {
            try
            {
                // Load the document on a background thread - Aspose.PDF's constructor
                // is a synchronous disk read and would otherwise block the UI thread.
                Document loaded = await Task.Run(() =>
                {
                    token.ThrowIfCancellationRequested();
                    // The document is opened on a worker thread and only handed to the field on
                    // the UI thread after the await, once the selection is known to be current.
                    return string.IsNullOrWhiteSpace(password) ? new Document(path) : new Document(path, password);
                }, token);

                // If the selection changed while the file was loading, the new selection has
                // already reset the lazy state. Disposing and returning here keeps this stale load
                // from overwriting it.
                if (token.IsCancellationRequested) { loaded.Dispose(); return; }
                _activePdfDoc = loaded;

                _lazyDocKind = "pdf";
                _lazyTotalPages = _activePdfDoc.Pages.Count;
                _lazyPageCursor = 0;

                // Each PDF preview gets its own directory, so page_N.png names from different
                // documents never collide. The directory is recorded in _tempFiles so it can be
                // tracked per session.
                _lazyTempDir = Path.Combine(Path.GetTempPath(), "PdfPreview_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(_lazyTempDir);
                _tempFiles.Add(_lazyTempDir);

                // Render only the first batch up front.
                string firstBatchHtml = await RenderNextPdfPageBatchAsync(PdfInitialBatchSize, token);

                if (token.IsCancellationRequested) return;

                // The shell is written to disk and then opened with Navigate rather than
                // NavigateToString, so the page has a file origin and can load the sibling
                // page_N.png files.
                string shell = BuildLazyPageShell(firstBatchHtml, _lazyTotalPages);

                string shellFile = Path.Combine(_lazyTempDir, "shell.html");
                await File.WriteAllTextAsync(shellFile, shell, Encoding.UTF8, token);

                PreviewBrowser.Navigate(new Uri(shellFile));

                PreviewPlaceholder.Visibility = Visibility.Collapsed;
            }
            catch (OperationCanceledException)
            {
                _logger.WriteLog("PDF preview operation was canceled.");
            }
            catch (Exception ex)
            {
                RenderHtmlInBrowser(CreateErrorHtml("PDF Error: " + ex.Message));
                _logger.WriteLog($"LoadPdfPreviewLazyAsync Error: {ex}");
            }
        }

        // Renders up to `batchSize` more pages (starting right after _lazyPageCursor)
        // and returns their wrapped HTML.
        private async Task<string> RenderNextPdfPageBatchAsync(int batchSize, CancellationToken token)
        {
            // Waiting with the token means a superseded selection stops queueing for the lock.
            // Every path that gets past the wait reaches the finally block, so Release is called
            // exactly once per acquired slot.
            await _lazyPageLock.WaitAsync(token);
            try
            {
                // Disposal can clear the document between batches, so a request arriving after a
                // new selection returns nothing instead of rendering from a stale document.
                if (_activePdfDoc == null || _lazyTempDir == null) return "";

                // Pages are 1-based in Aspose.PDF. For example, with cursor 12, batch 9 and 17
                // total pages, this renders pages 13 through 17 and then stops.
                int start = _lazyPageCursor + 1;
                int end = Math.Min(_lazyTotalPages, _lazyPageCursor + batchSize);

                // If start is past end, every page has already been rendered (or the document has
                // zero pages), so an empty string tells the caller there is nothing to append.
                if (start > end) return "";

                var sb = new StringBuilder();

                // PngDevice rendering is heavy CPU work - keep it off the UI
                // thread. Pages are rendered sequentially (one PNG per page) for the
                // batch, rather than parallelized, to stay gentle on memory.
                await Task.Run(() =>
                {
                    var resolution = new Aspose.Pdf.Devices.Resolution(PdfPreviewDpi);
                    var device = new Aspose.Pdf.Devices.PngDevice(resolution);

                    for (int pageNo = start; pageNo <= end; pageNo++)
                    {
                        token.ThrowIfCancellationRequested();

                        string imgPath = Path.Combine(_lazyTempDir, $"page_{pageNo}.png");

                        using (var stream = new FileStream(imgPath, FileMode.Create, FileAccess.Write))
                        {
                            device.Process(_activePdfDoc.Pages[pageNo], stream);
                        }

                        string uri = new Uri(imgPath).AbsoluteUri;
                        // The img src is an absolute file URI because the shell is loaded from a
                        // file in the same temp directory; the lazy attribute does not delay
                        // rendering, since the PNG is already written to disk at this point.
                        sb.Append(AddPage($"<div class='image-page'><img loading='lazy' src='{uri}' /></div>", pageNo, _lazyTotalPages));
                    }
                }, token);

                // The cursor only advances after the whole batch has rendered; if cancellation or
                // an error interrupts the loop, or the selection changed meanwhile, the cursor
                // stays put, and a later call starts again from the same first page.
                if (token.IsCancellationRequested) return "";
                _lazyPageCursor = end;

                return sb.ToString();
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"RenderNextPdfPageBatchAsync Error: {ex}");
                return "";
            }
            finally
            {
                _lazyPageLock.Release();
            }
        }

        // Called by the shell page through PreviewScriptBridge: renders the next batch, appends it
        // to #viewer, then tells the page whether more pages remain.
        internal async void LoadNextPdfPageBatch()
        {
            if (_isLoadingNextBatch || _activePdfDoc == null) return;
            _isLoadingNextBatch = true;
            try
            {
                string html = await RenderNextPdfPageBatchAsync(PdfNextBatchSize, _previewCts.Token);

                if (_lazyPageCursor >= _lazyTotalPages)
                {
                    if (html.Length > 0) AppendToViewer(html);
                    PreviewBrowser.InvokeScript("__onAllPagesLoaded");
                }
                else if (html.Length > 0)
                {
                    AppendToViewer(html);
                    PreviewBrowser.InvokeScript("__onBatchAppended");
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"LoadNextPdfPageBatch Error: {ex}");
            }
            finally
            {
                _isLoadingNextBatch = false;
            }
        }

        private void AppendToViewer(string html)
        {
            PreviewBrowser.InvokeScript("eval",
                "document.getElementById('viewer').insertAdjacentHTML('beforeend', " + System.Text.Json.JsonSerializer.Serialize(html) + ");");
        }

        // The shell that gets navigated to: initial pages + a JS scroll listener that
        // calls window.external.RequestNextPage whenever the viewer nears the bottom.
        private string BuildLazyPageShell(string initialBatchHtml, int totalPages)
        {
            return $@"
<html>
<head>
<meta charset='utf-8'/>
<meta http-equiv='X-UA-Compatible' content='IE=edge'/>
<style>
{PageViewerCss()}
</style>
</head>
<body>
<div class='viewer' id='viewer'>
{initialBatchHtml}
</div>
<div id='endOfDoc' style='display:none;text-align:center;color:#94a3b8;font-family:Segoe UI;padding:20px;'>End of document</div>
<script>
(function() {{
    // Plain scroll/resize polling instead of IntersectionObserver - the WebBrowser
    // control can run in an older IE document mode where that API doesn't exist,
    // which used to silently break lazy loading (and could pop a script error).
    var loading = false;
    var done = false;
    var THRESHOLD_PX = 900;

    function nearBottom() {{
        var scrollBottom = (window.pageYOffset || document.documentElement.scrollTop || 0) + window.innerHeight;
        var docHeight = Math.max(
            document.body.scrollHeight, document.documentElement.scrollHeight,
            document.body.offsetHeight, document.documentElement.offsetHeight);
        return scrollBottom >= (docHeight - THRESHOLD_PX);
    }}

    function requestMore() {{
        if (loading || done) return;
        if (!nearBottom()) return;
        loading = true;
        try {{ window.external.RequestNextPage(); }} catch (e) {{ loading = false; }}
    }}

    // Called from C# after a batch is appended: clears the in-flight flag and
    // immediately re-checks, so if the newly added pages still don't fill the
    // viewport (e.g. a very short page, or a tall monitor) we keep loading
    // automatically instead of waiting for the user to nudge the scrollbar.
    window.__onBatchAppended = function() {{
        loading = false;
        requestMore();
    }};

    window.__onAllPagesLoaded = function() {{
        loading = false;
        done = true;
        var el = document.getElementById('endOfDoc');
        if (el) el.style.display = 'block';
    }};

    window.addEventListener('scroll', requestMore, {{ passive: true }});
    window.addEventListener('resize', requestMore);

    // Kick things off in case the initial batch doesn't fill the viewport at all.
    setTimeout(requestMore, 250);
}})();
</script>
</body>
</html>";
        }

        private static string PageViewerCss() => @"
html {
    margin: 0;
    padding: 0;

    width: 100%;

    /* ROOT SCROLL */
    overflow-x: auto !important;
    overflow-y: auto !important;

    background: #eef1f6;
}

body {
    margin: 0;
    padding: 0;

    background: #eef1f6;
    font-family: 'Segoe UI', Arial, sans-serif;
    color: #222;

    /*
       IMPORTANT:
       Body khud horizontal scrollbar nahi banayega.
       Scroll root/html handle karega.
    */
    overflow-x: visible !important;
    overflow-y: visible !important;
}

.viewer {
    display: flex;
    flex-direction: column;
    align-items: center;

    padding: 40px 20px;
    gap: 18px;

    /*
       Don't restrict viewer width.
    */
    width: auto;
    min-width: 0;

    box-sizing: border-box;

    overflow: visible !important;
}

.page {
    /*
       VERY IMPORTANT
       Individual page par scrollbar bilkul nahi.
    */
    overflow: visible !important;
    overflow-x: visible !important;
    overflow-y: visible !important;

    /*
       Don't restrict wide PDF pages.
    */
    max-width: none !important;

    background: #fff;
    border-radius: 12px;
    border: 1px solid #e6eaf0;

    box-shadow: 0 6px 20px rgba(0,0,0,0.10);

    position: relative;
    box-sizing: border-box;

    margin: 0 auto;

    /*
       Important for root overflow
    */
    flex-shrink: 0;
}

.page:hover {
    transform: translateY(-2px);
    box-shadow: 0 10px 28px rgba(0,0,0,0.12);
}

.page-number {
    position: absolute;

    top: 10px;
    right: 12px;

    background: rgba(0,0,0,0.7);
    color: #fff;

    font-size: 11px;

    padding: 4px 10px;

    border-radius: 20px;

    z-index: 10;
}

.splitter {
    width: 900px;
    max-width: none;

    height: 18px;

    display: flex;

    justify-content: center;
    align-items: center;

    flex-shrink: 0;
}

.splitter::before {
    content: '';

    width: 80%;
    height: 2px;

    background: linear-gradient(
        to right,
        transparent,
        #9aa4b2,
        transparent
    );
}

.image-page {
    display: flex;

    justify-content: flex-start;
    align-items: flex-start;

    padding: 20px;

    /*
       Don't create a scrollbar here.
       Let the root handle it.
    */
    width: auto;

    overflow: visible !important;

    flex-shrink: 0;

    box-sizing: border-box;
}

.image-page img {
    /*
       Image can be wider than viewport.
       Root will scroll horizontally.
    */
    max-width: none !important;

    width: auto;
    height: auto;

    display: block;

    border-radius: 10px;

    box-shadow: 0 8px 20px rgba(0,0,0,0.12);

    background: white;
}

/*
   ROOT SCROLLBAR
*/
html::-webkit-scrollbar {
    width: 10px;
    height: 10px;
}

html::-webkit-scrollbar-track {
    background: #eef1f6;
}

html::-webkit-scrollbar-thumb {
    background: #c1c7d0;
    border-radius: 10px;
}

html::-webkit-scrollbar-thumb:hover {
    background: #9aa4b2;
}

/*
   Remove scrollbar from every page/container
*/
.page::-webkit-scrollbar,
.image-page::-webkit-scrollbar,
.viewer::-webkit-scrollbar {
    width: 0;
    height: 0;
}
";

        // Wraps page content in a page frame with a page-number badge and a splitter.
        private string AddPage(string content, int pageNo, int totalPages = 0)
        {
            try
            {
                // A totalPages of zero or less produces a label without the total, for example
                // "Page 3".
                string pageLabel = totalPages > 0
                    ? $"Page {pageNo} / {totalPages}"
                    : $"Page {pageNo}";

                return $@"
<div class='page'>
    <div class='page-number'>{pageLabel}</div>
    {content}
</div>
<div class='splitter'></div>";
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"AddPage Error: {ex}");
                return "";
            }
        }

        private void PreviewBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Re-assert silent-script-error suppression on every completion - a
            // freshly created ActiveX control does NOT automatically inherit a
            // setting applied to a previous instance.
            SuppressScriptErrors(PreviewBrowser);

            // Forces the WebBrowser control to recheck its size after the
            // HTML content finishes loading, so a preview doesn't stay stuck at a
            // stale viewport until the host window is resized.
            try
            {
                PreviewBrowser.InvalidateVisual();
                PreviewBrowser.UpdateLayout();
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"PreviewBrowser_LoadCompleted InvalidateVisual/UpdateLayout Error: {ex}");
            }

            _navTcs?.TrySetResult(true);
        }

        // ================= PLAIN FALLBACK =================
        private async Task LoadPlainFallbackPreviewAsync(string path, CancellationToken token)
        {
            try
            {
                var sb = new StringBuilder();
                sb.Append("<html><body><pre>");

                using (FileStream stream = File.OpenRead(path))
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line;

                    // Cancellation is checked between lines. A cancelled read exits the loop
                    // quietly, and the check after the loop then discards the partial text.
                    while (!token.IsCancellationRequested &&
                           (line = await reader.ReadLineAsync()) != null)
                    {
                        sb.Append(WebUtility.HtmlEncode(line));
                        sb.Append('\n');
                    }
                }

                sb.Append("</pre></body></html>");

                if (token.IsCancellationRequested) return;

                PreviewBrowser.NavigateToString(
                    InjectZoomIntoHtml(sb.ToString()));

                PreviewPlaceholder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                PreviewPlaceholder.Visibility = Visibility.Visible;
                _logger.WriteLog($"LoadPlainFallbackPreviewAsync Error: {ex}");
            }
        }
    }
}
