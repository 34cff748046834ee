using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Http;

namespace LORNEZA.Services
{
    /// <summary>
    /// Downloads video files to a local cache directory ahead of playback so the player can
    /// load them from disk instead of streaming over the network.
    ///
    /// Why not a full NSURLSession / OkHttp background download?
    /// Overkill for short clips. HttpClient + FileStream is plenty.
    /// </summary>
    public class VideoPrefetchService
    {
        // Process-shared HttpClient. Reusing the same client across downloads keeps the
        // TCP/TLS connection alive so subsequent prefetches don't pay the handshake cost.
        private static readonly Lazy<HttpClient> _http = new(() =>
        {
            // One client for the whole process. It is never disposed, and its headers are set only
            // once, here.
            var c = new HttpClient { Timeout = TimeSpan.FromSeconds(DownloadTimeoutSeconds) };
            c.DefaultRequestHeaders.UserAgent.ParseAdd("LORNEZA/1.0");
            return c;
        });

        // Hard cap on downloaded file size. Videos are short clips; anything bigger is
        // either an error response (HTML body) or the wrong file. Cap at 100 MB.
        private const long MaxVideoBytes = 100L * 1024 * 1024;

        // Cache size budget. Oldest files evict when total > this.
        private const long CacheBudgetBytes = 200L * 1024 * 1024;

        // Per-request download time limit in seconds (same as the HttpClient timeout).
        private const int DownloadTimeoutSeconds = 90;

        private readonly string _cacheDir;
        // Serializes file writes to avoid two concurrent downloads of the same video
        // stomping each other. Only one download runs at a time; later calls wait.
        private readonly SemaphoreSlim _downloadLock = new(1, 1);
        // Track in-flight downloads so a second call for the same URL doesn't start
        // another download.
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _activeDownloads = new();

        // Most recent access time per URL, used for LRU eviction.
        private readonly ConcurrentDictionary<string, DateTime> _lastAccessed = new();
        // Protects the eviction sweep from running concurrently with itself.
        private readonly object _evictLock = new();

        public VideoPrefetchService()
        {
            // Cache lives under the OS cache directory; the OS may purge it, but that's fine;
            // the cache rebuilds on the next session.
            _cacheDir = Path.Combine(FileSystem.CacheDirectory, "video_prefetch");
            // Creates the cache folder, or does nothing if it already exists.
            Directory.CreateDirectory(_cacheDir);
            Debug.WriteLine($"[Prefetch] cache dir={_cacheDir}");
        }

        /// <summary>
        /// Returns the local file path if this URL is already cached, otherwise null.
        /// Synchronous check used to decide whether to play from disk or from the URL.
        /// </summary>
        public string GetLocalPathIfCached(string url)
        {
            // Returns null for a blank URL, a missing file or an empty file.
            if (string.IsNullOrWhiteSpace(url)) return null;
            string path = PathFor(url);
            if (!File.Exists(path)) return null;

            // Guard against zero-length files; a previously failed download might
            // have left an empty .mp4. Delete so the next prefetch attempt retries.
            try
            {
                var info = new FileInfo(path);
                // A zero-length file is deleted so the next prefetch downloads it again instead of
                // treating it as cached.
                if (info.Length == 0)
                {
                    try { File.Delete(path); } catch { }
                    return null;
                }
            }
            catch { return null; }

            // A cache hit refreshes the URL's eviction timestamp, so clips being played are
            // evicted last.
            _lastAccessed[url] = DateTime.UtcNow;
            return path;
        }

        /// <summary>
        /// Start downloading a video in the background. Returns immediately; calls for a URL
        /// that is already cached or downloading do nothing. Safe to call from the main thread.
        /// </summary>
        public void PrefetchInBackground(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            // A plain prefix test: only URLs beginning with "http" in any case are downloaded;
            // local paths are skipped.
            if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return;

            // Already cached: no-op.
            if (GetLocalPathIfCached(url) is not null) return;

            // Already downloading: no-op.
            if (_activeDownloads.ContainsKey(url)) return;

            var cts = new CancellationTokenSource();
            // Two callers can both pass ContainsKey; TryAdd lets only one register, and the other
            // disposes its unused source.
            if (!_activeDownloads.TryAdd(url, cts))
            {
                cts.Dispose();
                return;
            }

            // The loop is started without the token. A download cancelled before it begins throws
            // at the lock wait and lands in the cancelled branch.
            _ = Task.Run(async () =>
            {
                try
                {
                    await DownloadAsync(url, cts.Token);
                }
                catch (OperationCanceledException)
                {
                    Debug.WriteLine($"[Prefetch] cancelled url={Short(url)}");
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[Prefetch] FAILED url={Short(url)} err={ex.Message}");
                }
                finally
                {
                    // Removing the entry on every outcome lets a later call retry after a failure
                    // or a cancel.
                    if (_activeDownloads.TryRemove(url, out var c))
                        c.Dispose();
                }
            });
        }

        /// <summary>Cancels an active or queued download for this URL.</summary>
        public void CancelPrefetch(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            if (_activeDownloads.TryGetValue(url, out var cts))
            {
                // The source may be disposed between the lookup and Cancel; that exception is
                // swallowed.
                try { cts.Cancel(); } catch { }
            }
        }

        /// <summary>Cancels downloads for URLs NOT in the provided keep set.</summary>
        public void CancelAllExcept(IEnumerable<string> keepUrls)
        {
            // Matching is case-insensitive, so URLs that differ only in case count as kept.
            var keep = new HashSet<string>(keepUrls ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            foreach (var kv in _activeDownloads)
            {
                if (!keep.Contains(kv.Key))
                {
                    try { kv.Value.Cancel(); } catch { }
                }
            }
        }

        // ---------- Implementation ----------

        private async Task DownloadAsync(string url, CancellationToken ct)
        {
            // Only one download runs at a time; queued ones wait here, and cancelling one that is
            // waiting throws here.
            await _downloadLock.WaitAsync(ct);
            try
            {
                // Re-check after acquiring lock; someone else might have downloaded in between.
                if (GetLocalPathIfCached(url) is not null) return;

                ct.ThrowIfCancellationRequested();

                string finalPath = PathFor(url);
                string tempPath = finalPath + ".part";
                var sw = Stopwatch.StartNew();

                // Reading headers first lets the size check run before any body bytes arrive.
                using (var resp = await _http.Value.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct))
                {
                    resp.EnsureSuccessStatusCode();

                    // Guard against unreasonably large files (wrong content served).
                    var contentLength = resp.Content.Headers.ContentLength;
                    // A declared 150 MB file is skipped before anything is written; one with no
                    // declared length once the bytes read pass the cap.
                    if (contentLength.HasValue && contentLength.Value > MaxVideoBytes)
                    {
                        Debug.WriteLine($"[Prefetch] TOO LARGE {contentLength.Value / 1024 / 1024}MB url={Short(url)} skipping");
                        return;
                    }

                    await using var src = await resp.Content.ReadAsStreamAsync(ct);
                    // FileMode.Create truncates any .part file left by an earlier attempt.
                    await using var dest = File.Open(tempPath, FileMode.Create, FileAccess.Write, FileShare.None);

                    var buffer = new byte[64 * 1024];
                    int read;
                    long total = 0;
                    while ((read = await src.ReadAsync(buffer.AsMemory(), ct)) > 0)
                    {
                        if ((total += read) > MaxVideoBytes)
                        {
                            Debug.WriteLine($"[Prefetch] TOO LARGE over {MaxVideoBytes / 1024 / 1024}MB url={Short(url)} skipping");
                            return;
                        }
                        await dest.WriteAsync(buffer.AsMemory(0, read), ct);
                    }
                    await dest.FlushAsync(ct);
                } // response and streams disposed here

                // A cancel after the body is fully read still discards it; the finally block
                // deletes the .part file.
                ct.ThrowIfCancellationRequested();

                // Rename from .part to the final name so readers see either no file
                // or the complete one.
                try
                {
                    // File.Move without overwrite throws if the target exists, so any old file is
                    // removed first.
                    if (File.Exists(finalPath))
                        File.Delete(finalPath);
                    File.Move(tempPath, finalPath);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[Prefetch] move failed url={Short(url)} err={ex.Message}");
                    try { File.Delete(tempPath); } catch { }
                    return;
                }

                _lastAccessed[url] = DateTime.UtcNow;
                var fileInfo = new FileInfo(finalPath);
                sw.Stop();
                Debug.WriteLine($"[Prefetch] downloaded url={Short(url)} bytes={fileInfo.Length} elapsed={sw.ElapsedMilliseconds}ms");

                // Evict on a background thread; doesn't need to block the caller.
                _ = Task.Run(EvictIfOverBudget);
            }
            finally
            {
                // After a successful move no .part file remains, so this cleanup only matters on
                // failure, cancel or a skipped file.
                _downloadLock.Release();
                // Clean up any leftover .part file if the download was cancelled midway.
                try
                {
                    string tempPath = PathFor(url) + ".part";
                    if (File.Exists(tempPath)) File.Delete(tempPath);
                }
                catch { }
            }
        }

        /// <summary>LRU eviction. Runs on a background thread after each successful download.</summary>
        private void EvictIfOverBudget()
        {
            lock (_evictLock)
            {
                try
                {
                    // Excludes in-progress .part files from the size total.
                    var files = new DirectoryInfo(_cacheDir)
                        .GetFiles("*.mp4")
                        .Where(f => !f.Name.EndsWith(".part"))
                        .ToList();

                    long total = files.Sum(f => f.Length);
                    // At or under 200 MB, nothing is deleted.
                    if (total <= CacheBudgetBytes) return;

                    // Sort by last-access timestamp (LRU first). Files that weren't touched
                    // this session fall back to filesystem LastWriteTimeUtc.
                    var byLru = files
                        .Select(f => {
                            // A URL is found only if it was accessed in this process; otherwise
                            // the file's last write time is used instead.
                            string url = UrlForFilename(f.Name);
                            var ts = (url is not null && _lastAccessed.TryGetValue(url, out var t))
                                ? t
                                : f.LastWriteTimeUtc;
                            return (File: f, Url: url, Ts: ts);
                        })
                        .OrderBy(x => x.Ts)
                        .ToList();

                    // Deletes oldest first until within budget. With 230 MB in total and a 40 MB
                    // oldest file, one deletion leaves 190 MB.
                    foreach (var item in byLru)
                    {
                        if (total <= CacheBudgetBytes) break;
                        try
                        {
                            long size = item.File.Length;
                            // If a delete fails, the file is skipped and its size stays counted,
                            // so the sweep moves on to the next file.
                            item.File.Delete();
                            total -= size;
                            if (item.Url is not null) _lastAccessed.TryRemove(item.Url, out _);
                            Debug.WriteLine($"[Prefetch] evicted url={Short(item.Url)} bytes={size}");
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[Prefetch] evict error={ex.Message}");
                }
            }
        }

        private string PathFor(string url) => Path.Combine(_cacheDir, FilenameFor(url));

        /// <summary>SHA-1 of the URL, hex-encoded: deterministic and short.</summary>
        private static string FilenameFor(string url)
        {
            // The exact URL string is hashed, so any difference in case or query string gives a
            // different file. Names are 40 hex characters plus ".mp4".
            using var sha = System.Security.Cryptography.SHA1.Create();
            byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(url));
            var sb = new System.Text.StringBuilder(hash.Length * 2);
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString() + ".mp4";
        }

        /// <summary>Reverse lookup: find the URL that hashes to this filename. O(n) but fine.</summary>
        private string UrlForFilename(string filename)
        {
            // Only URLs in _lastAccessed can be found; every file in a sweep rehashes each of
            // them.
            foreach (var kv in _lastAccessed)
            {
                if (FilenameFor(kv.Key) == filename) return kv.Key;
            }
            return null;
        }

        private static string Short(string url)
        {
            if (string.IsNullOrEmpty(url)) return "(empty)";
            int i = url.LastIndexOf('/');
            // Shows the last path segment for logs, e.g. ".../v/abc.mp4" becomes "abc.mp4"; a URL
            // ending in "/" is shown whole.
            return i >= 0 && i < url.Length - 1 ? url.Substring(i + 1) : url;
        }
    }
}
