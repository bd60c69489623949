/*
 * Shows the git state of the config repository in a Blazor component and lets the user commit,
 * discard, fetch, push, pull and add a remote. On initialization it reads the repo status. Unless
 * the repo is unavailable, it then checks for a remote and starts a 15-second background poll that
 * updates the status only when it changes and no operation is running. Each action clears the last
 * error, raises its own busy flag and runs repository calls off the render thread. It then
 * re-reads status or sync state and reloads resources where files may have changed. Dispose stops
 * the poll.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Git;
using RackPeek.Domain.Git.UseCases;
using RackPeek.Domain.Persistence;

namespace Shared.Rcl.Layout
{
    public partial class GitStatusIndicator : ComponentBase, IDisposable
    {
        [Inject] private IResourceCollection Resources { get; set; } = default!;

        [Inject] private IGitRepository GitRepo { get; set; } = default!;

        [Inject] private AddRemoteUseCase AddRemoteUseCase { get; set; } = default!;

        [Inject] private PullUseCase PullUseCase { get; set; } = default!;

        [Inject] private PushUseCase PushUseCase { get; set; } = default!;

        [Inject] private RestoreAllUseCase RestoreAll { get; set; } = default!;

        [Inject] private CommitAllUseCase CommitAll { get; set; } = default!;

        [Inject] private InitRepoUseCase InitRepo { get; set; } = default!;

        private GitRepoStatus _status;
        private string _remoteUrl = "";
        /// <summary>
        /// Holds the last fetched sync state; it is replaced whole after each fetch, push or pull,
        /// and AddRemoteAsync reads its Behind count.
        /// </summary>
        private GitSyncStatus _syncStatus = new(0, 0, false);
        private bool _isCommitting;
        private bool _isRestoring;
        private bool _showAddRemote;
        private bool _hasRemote;
        private bool _isFetching;
        private bool _isPushing;
        private bool _isPulling;
        private string? _errorMessage;

        private PeriodicTimer? _timer;
        private CancellationTokenSource? _cts;

        protected override async Task OnInitializedAsync()
        {
            // Task.Run moves the synchronous repository call onto the thread pool so
            // initialization does not block rendering.
            _status = await Task.Run(() => GitRepo.GetStatus());

            // Returning here leaves _cts and _timer null, so no poll runs and the null-conditional
            // calls in Dispose do nothing.
            if (_status == GitRepoStatus.Unavailable)
                return;

            _hasRemote = await Task.Run(() => GitRepo.HasRemote());

            // Background poll for status changes
            _cts = new CancellationTokenSource();
            _timer = new PeriodicTimer(TimeSpan.FromSeconds(15));
            // The poll task is discarded and not awaited; it ends only through cancellation in
            // Dispose or the timer being disposed.
            _ = PollStatusAsync(_cts.Token);
        }

        private async Task PollStatusAsync(CancellationToken ct)
        {
            try
            {
                // WaitForNextTickAsync throws OperationCanceledException when the token is
                // cancelled, which the catch below absorbs.
                while (_timer != null && await _timer.WaitForNextTickAsync(ct))
                {
                    // Skipping while busy keeps the poll from overwriting _status in the middle of
                    // an operation, since each operation re-reads status itself when it finishes.
                    if (_isBusy) continue; // skip poll during save/restore/sync
                    var current = await Task.Run(() => GitRepo.GetStatus(), ct);
                    if (current != _status)
                    {
                        _status = current;
                        // A render is requested only when the status actually differs, and it goes
                        // through InvokeAsync so it runs on the component's dispatcher from this
                        // background loop.
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
            catch (OperationCanceledException) { } // expected on dispose
        }

        /// <summary>
        /// Clearing the URL makes the form start empty the next time it opens.
        /// </summary>
        private void CancelAddRemote() { _showAddRemote = false; _remoteUrl = ""; }

        private async Task AddRemoteAsync()
        {
            _errorMessage = null;
            try
            {
                var error = await AddRemoteUseCase.ExecuteAsync(_remoteUrl);
                // A non-null string from the use case means failure; the form stays open and the
                // URL is kept so it can be corrected.
                if (error != null) { _errorMessage = error; return; }
                _hasRemote = true;
                _showAddRemote = false;
                _remoteUrl = "";
                _syncStatus = await Task.Run(() => GitRepo.FetchAndGetSyncStatus());
                // PullAsync clears _errorMessage and applies its own error handling and busy flag.
                if (_syncStatus.Behind > 0)
                    await PullAsync(); // auto-pull on first add
            }
            catch (Exception ex) { _errorMessage = $"Remote error: {ex.Message}"; }
        }

        private async Task CommitAsync()
        {
            _errorMessage = null;
            _isCommitting = true;
            try
            {
                var message = $"rackpeek: save config {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC";
                var error = await CommitAll.ExecuteAsync(message);
                if (error != null)
                {
                    _errorMessage = error;
                }
                // Status and resources are refreshed even when the commit reported an error, so
                // the indicator reflects what the repository actually holds.
                _status = await Task.Run(() => GitRepo.GetStatus());
                await Resources.LoadAsync();
            }
            catch (Exception ex) { _errorMessage = $"Commit error: {ex.Message}"; }
            finally { _isCommitting = false; }
        }

        private async Task FetchSyncStatusAsync()
        {
            _errorMessage = null;
            _isFetching = true;
            try { _syncStatus = await Task.Run(() => GitRepo.FetchAndGetSyncStatus()); }
            catch (Exception ex) { _errorMessage = $"Sync error: {ex.Message}"; }
            finally { _isFetching = false; }
        }

        private async Task PushAsync()
        {
            _errorMessage = null;
            _isPushing = true;
            try
            {
                var error = await PushUseCase.ExecuteAsync();
                if (error != null) _errorMessage = error;
                // Sync state is re-fetched whether or not the push reported an error.
                _syncStatus = await Task.Run(() => GitRepo.FetchAndGetSyncStatus());
            }
            catch (Exception ex) { _errorMessage = $"Push error: {ex.Message}"; }
            finally { _isPushing = false; }
        }

        private async Task PullAsync()
        {
            _errorMessage = null;
            _isPulling = true;
            try
            {
                var error = await PullUseCase.ExecuteAsync();
                if (error != null) _errorMessage = error;
                _syncStatus = await Task.Run(() => GitRepo.FetchAndGetSyncStatus());
                // A pull can change the working files, so repo status is re-read and resources
                // reloaded in addition to the sync state.
                _status = await Task.Run(() => GitRepo.GetStatus());
                await Resources.LoadAsync();
            }
            catch (Exception ex) { _errorMessage = $"Pull error: {ex.Message}"; }
            finally { _isPulling = false; }
        }

        private async Task DiscardAsync()
        {
            _errorMessage = null;
            _isRestoring = true;
            try
            {
                var error = await RestoreAll.ExecuteAsync();
                if (error != null)
                {
                    _errorMessage = error;
                }
                _status = await Task.Run(() => GitRepo.GetStatus());
                await Resources.LoadAsync();
            }
            catch (Exception ex) { _errorMessage = $"Discard error: {ex.Message}"; }
            finally { _isRestoring = false; }
        }

        /// <summary>
        /// _isBusy is read only by the poll loop and covers every action flag except adding a
        /// remote.
        /// </summary>
        private bool _isBusy => _isCommitting || _isRestoring || _isSyncing;
        private bool _isSyncing => _isPushing || _isPulling || _isFetching;

        public void Dispose()
        {
            // Cancelling before disposing ends the pending tick wait; disposing the timer also
            // makes any later wait return false.
            _cts?.Cancel();
            _cts?.Dispose();
            _timer?.Dispose();
        }
    }
}
