using System.Net.Http.Json;

namespace LORNEZA.Services
{
    /// <summary>
    /// Service that POSTs /api/users/heartbeat every 60 seconds
    /// while the app is in the foreground so the server can track presence.
    ///
    /// Call Start(userId) on launch and Pause() / Resume() when the app goes
    /// to background and comes back.
    /// </summary>
    public class HeartbeatService
    {
        /// <summary>
        /// The first heartbeat goes out at once, then one every 60 seconds until the token is
        /// cancelled.
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(60);
        private const string HeartbeatPath = "api/users/heartbeat";

        private readonly HttpClient _http;
        private CancellationTokenSource? _cts;
        private int _userId;
        private bool _running;
        private readonly object _gate = new();

        public HeartbeatService(HttpClient http)
        {
            _http = http ?? throw new ArgumentNullException(nameof(http));
        }

        // Parameterless convenience that spins up its own HttpClient pointed at
        // the API host.
        public HeartbeatService()
            : this(new HttpClient
            {
                BaseAddress = new Uri(ApiConstants.BaseUrl + "/"),
                Timeout = TimeSpan.FromSeconds(15),
            })
        {
        }

        public bool IsRunning
        {
            get { lock (_gate) return _running; }
        }

        public Int32 CurrentUserId
        {
            get { lock (_gate) return _userId; }
        }

        /// <summary>
        /// Begin posting heartbeats. Safe to call multiple times - subsequent
        /// calls with the same userId no-op if we're already running.
        /// </summary>
        public void Start(int userId)
        {
            // A zero or negative id is ignored and leaves any loop that is already running
            // untouched.
            if (userId <= 0) return;
            lock (_gate)
            {
                // Starting again with the same user does nothing; a different user cancels the old
                // loop and clears its state before the new one starts.
                if (_running && _userId == userId) return;
                StopInternalLocked();
                _userId = userId;
                _running = true;
                _cts = new CancellationTokenSource();
            }

            CancellationToken token = _cts!.Token;
            _ = Task.Run(() => RunLoopAsync(userId, token), token);
        }

        /// <summary>Stop the loop entirely (logout / session cleared).</summary>
        public void Stop()
        {
            lock (_gate) StopInternalLocked();
        }

        /// <summary>Pause for app-goes-background - cheaper than re-Start.</summary>
        public void Pause()
        {
            lock (_gate)
            {
                if (!_running) return;
                // Only the token is dropped: _running and _userId stay set, and Resume relies on
                // both to restart the loop.
                _cts?.Cancel();
                _cts = null;
                // Don't clear _userId - we'll resume with the same one.
            }
        }

        /// <summary>Resume after Pause - reuses the stored userId.</summary>
        public void Resume()
        {
            int userId;
            CancellationToken token;
            lock (_gate)
            {
                if (!_running || _userId <= 0) return;
                // A non-null source means the loop was never paused, so a second Resume cannot
                // start a second loop.
                if (_cts is not null) return;
                _cts = new CancellationTokenSource();
                userId = _userId;
                token = _cts.Token;
            }
            _ = Task.Run(() => RunLoopAsync(userId, token), token);
        }

        /// <summary>
        /// The caller must hold _gate. This resets everything, so Resume has nothing to restart
        /// afterwards.
        /// </summary>
        private void StopInternalLocked()
        {
            try { _cts?.Cancel(); } catch { /* ignore */ }
            _cts = null;
            _running = false;
            _userId = 0;
        }

        private async Task RunLoopAsync(int userId, CancellationToken token)
        {
            // Fire one immediately so the user shows up as online right after login
            // instead of waiting up to 60s for the first tick.
            await SendOnceAsync(userId);

            while (!token.IsCancellationRequested)
            {
                try { await Task.Delay(Interval, token); }
                catch (TaskCanceledException) { break; }

                // Checked again after the delay, because cancellation can arrive just as the delay
                // completes.
                if (token.IsCancellationRequested) break;
                await SendOnceAsync(userId);
            }
        }

        private async Task SendOnceAsync(int userId)
        {
            try
            {
                // The body is a JSON object with one field, e.g. {"userId":42}. The token is not
                // passed here, so a request already in flight is not cut short by Pause or Stop.
                using var resp = await _http.PostAsJsonAsync(HeartbeatPath, new { userId });
                // Non-2xx is ignored; the loop continues and we'll try again next interval.
                _ = resp.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                // Network blips don't crash the loop.
            }
        }
    }
}
