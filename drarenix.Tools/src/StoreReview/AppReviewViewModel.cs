/*
 * View model for a review form. It holds the star score, title, body, author name and store-share
 * choice. LoadExistingAsync fills these from the user's earlier review, SubmitAsync sends them
 * through AppReviewService, and WithdrawAsync deletes the review and clears the form.
 * OpenClaimUrlAsync opens the link returned by the last submit. The private IsBusy flag is set
 * around each service call and gates CanSubmit and CanWithdraw. Computed properties have no
 * setter, so the setters they depend on raise their change notifications explicitly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace drarenix.Tools.StoreReview
{
    /// <summary>
    /// Drives the in-app review sheet: star score, review text, optional
    /// hand-off to the store's own review dialog.
    /// </summary>
    public sealed class AppReviewViewModel : INotifyPropertyChanged
    {
        private string _title = "";
        private string _body = "";
        private string _authorName = "";
        private int _score;
        private bool _shareWithStore;
        private bool _isBusy;
        private string _statusMessage = "";
        private bool _submittedSuccessfully;
        private string _claimUrl = "";
        private bool _hasExistingReview;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Opens an arbitrary URL with the OS (optional). Defaults to the
        /// shell verb.
        /// </summary>
        public Func<string, Task>? OpenUrlAsync { get; set; }

        #region Bindable Properties

        public int Score
        {
            get => _score;
            set
            {
                // The value is clamped before the equality check. Setting 7 stores 5, and setting
                // -2 stores 0. Setting 7 while the score is already 5 raises nothing.
                var clamped = Math.Clamp(value, 0, 5);
                if (_score == clamped) return;
                _score = clamped;
                Raise(nameof(Score));
                // The stars, the label and CanSubmit are derived from Score and have no backing
                // field, so bound views refresh them only because their names are raised here.
                Raise(nameof(Star1));
                Raise(nameof(Star2));
                Raise(nameof(Star3));
                Raise(nameof(Star4));
                Raise(nameof(Star5));
                Raise(nameof(ScoreLabel));
                Raise(nameof(CanSubmit));
            }
        }

        public string Title
        {
            get => _title;
            set => SetField(ref _title, value);
        }

        public string Body
        {
            get => _body;
            set => SetField(ref _body, value);
        }

        public string AuthorName
        {
            get => _authorName;
            set => SetField(ref _authorName, value);
        }

        public bool ShareWithStore
        {
            get => _shareWithStore;
            set => SetField(ref _shareWithStore, value);
        }

        /// <summary>Whether the store review API is wired up on this platform at all.</summary>
        public bool IsStoreShareAvailable => StoreReviewService.IsStoreReviewAvailable;

        public string StoreShareHint =>
            "Der Store nimmt Bewertungen nur ueber seinen eigenen Dialog entgegen. " +
            "Wir oeffnen ihn nach dem Senden, dort gibst du deine Bewertung noch einmal ein.";

        /// <summary>
        /// Star n is filled when Score is at least n. For example, Score 3 shows three filled and
        /// two empty stars.
        /// </summary>
        public string Star1 => Score >= 1 ? FilledStar : EmptyStar;
        public string Star2 => Score >= 2 ? FilledStar : EmptyStar;
        public string Star3 => Score >= 3 ? FilledStar : EmptyStar;
        public string Star4 => Score >= 4 ? FilledStar : EmptyStar;
        public string Star5 => Score >= 5 ? FilledStar : EmptyStar;

        private const string FilledStar = "★";
        private const string EmptyStar = "☆";

        /// <summary>
        /// Score is clamped to 0..5, so the default arm is reached only at 0, which is the initial
        /// value and the value after a withdraw.
        /// </summary>
        public string ScoreLabel => Score switch
        {
            1 => "Gefaellt mir gar nicht",
            2 => "Geht besser",
            3 => "In Ordnung",
            4 => "Gut",
            5 => "Ausgezeichnet",
            _ => "Bitte Sterne antippen"
        };

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // The dependent flags are raised only when the busy state really changed, because
                // SetField returns false otherwise.
                if (!SetField(ref _isBusy, value)) return;
                Raise(nameof(CanSubmit));
                Raise(nameof(CanWithdraw));
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            private set => SetField(ref _statusMessage, value);
        }

        public bool SubmittedSuccessfully
        {
            get => _submittedSuccessfully;
            private set => SetField(ref _submittedSuccessfully, value);
        }

        public string ClaimUrl
        {
            get => _claimUrl;
            private set
            {
                if (SetField(ref _claimUrl, value))
                    Raise(nameof(HasClaimUrl));
            }
        }

        public bool HasClaimUrl => !string.IsNullOrEmpty(ClaimUrl);

        public bool HasExistingReview
        {
            get => _hasExistingReview;
            private set
            {
                if (SetField(ref _hasExistingReview, value))
                    Raise(nameof(CanWithdraw));
            }
        }

        /// <summary>
        /// Title and author name may be empty. Body changes reach this flag through the special
        /// case in SetField.
        /// </summary>
        public bool CanSubmit =>
            !IsBusy && Score >= 1 && !string.IsNullOrWhiteSpace(Body);

        public bool CanWithdraw => !IsBusy && HasExistingReview;

        #endregion

        #region Commands

        /// <summary>
        /// Accepts a boxed int or anything whose ToString parses as an int, such as the string "4".
        /// A null or unparsable parameter leaves the score unchanged. Out-of-range numbers are
        /// clamped by Score.
        /// </summary>
        public void SetScore(object? scoreParameter)
        {
            if (scoreParameter is int i)
            {
                Score = i;
                return;
            }
            if (int.TryParse(scoreParameter?.ToString(), out var parsed))
                Score = parsed;
        }

        #endregion

        public async Task LoadExistingAsync()
        {
            // Keeps submit and withdraw disabled while the lookup runs.
            IsBusy = true;
            try
            {
                var existing = await AppReviewService.GetOwnReviewAsync();
                if (existing != null)
                {
                    Score = existing.Score;
                    Title = existing.Title;
                    Body = existing.Body;
                    AuthorName = existing.AuthorName;
                    ShareWithStore = existing.SharedToStore;
                    HasExistingReview = true;
                    // Only the exact status "approved" gives the published message. Any other
                    // status is shown as still under review.
                    StatusMessage = existing.Status == "approved"
                        ? "Deine Bewertung ist veroeffentlicht. Aenderst du sie, wird sie erneut geprueft."
                        : "Deine Bewertung wurde uebermittelt und wird noch geprueft.";
                }
            }
            catch (Exception ex)
            {
                // Prefilling is a convenience — a failed lookup must not block submitting.
                Logger.Log($"[AppReview] Loading the existing review failed: {ex.Message}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task SubmitAsync()
        {
            // Repeats the CanSubmit check so a call made while busy, without stars, or with a
            // blank body does nothing.
            if (!CanSubmit) return;

            IsBusy = true;
            StatusMessage = "";

            try
            {
                // Store sharing is requested only if the user chose it and the platform supports
                // it. Whitespace-only bodies never get here, so the trimmed body is non-empty.
                var result = await AppReviewService.SubmitAsync(new AppReviewSubmission
                {
                    Score = Score,
                    Title = Title.Trim(),
                    Body = Body.Trim(),
                    AuthorName = AuthorName.Trim(),
                    ShareWithStore = ShareWithStore && IsStoreShareAvailable,
                    Language = "de",
                });

                ClaimUrl = result.ClaimUrl;
                HasExistingReview = true;
                SubmittedSuccessfully = true;
                // The extra hint appears only when sharing was requested and available but the
                // result reports that the store dialog did not open.
                StatusMessage = ShareWithStore && IsStoreShareAvailable && !result.StoreReviewOpened
                    ? "Danke! Deine Bewertung wurde uebermittelt und wird noch geprueft. " +
                      "Der Store-Dialog liess sich nicht oeffnen — du kannst dort spaeter direkt bewerten."
                    : "Danke! Deine Bewertung wurde uebermittelt und wird noch geprueft.";
            }
            catch (Exception ex)
            {
                // On failure, ClaimUrl and HasExistingReview keep their earlier values, so a
                // previous review still counts as existing.
                StatusMessage = $"Senden fehlgeschlagen: {ex.Message}";
                SubmittedSuccessfully = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task WithdrawAsync()
        {
            if (!CanWithdraw) return;
            IsBusy = true;
            StatusMessage = "";

            try
            {
                await AppReviewService.WithdrawOwnReviewAsync();
                // The form is cleared, but AuthorName and ShareWithStore are kept for a later
                // review. Score 0 and an empty body turn CanSubmit off.
                Score = 0;
                Title = "";
                Body = "";
                ClaimUrl = "";
                HasExistingReview = false;
                SubmittedSuccessfully = false;
                StatusMessage = "Deine Bewertung wurde zurueckgezogen.";
            }
            catch (Exception ex)
            {
                // The form and HasExistingReview stay as they were, so the user can try the
                // withdraw again.
                StatusMessage = $"Zuruecknehmen fehlgeschlagen: {ex.Message}";
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task OpenClaimUrlAsync()
        {
            if (!HasClaimUrl) return;
            try
            {
                // An injected opener takes priority. Without one, the URL is handed to the
                // operating system through shell execute.
                if (OpenUrlAsync != null)
                {
                    await OpenUrlAsync(ClaimUrl);
                    return;
                }
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = ClaimUrl,
                    UseShellExecute = true,
                });
            }
            catch (Exception ex)
            {
                // Failures from either path end up in the status text and are not rethrown.
                StatusMessage = $"Link konnte nicht geoeffnet werden: {ex.Message}";
            }
        }

        private bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            // Returning false when nothing changed lets IsBusy, ClaimUrl and HasExistingReview
            // skip raising their dependent properties.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            Raise(propertyName);
            // CanSubmit depends on Body, but Body's setter calls only SetField, so the dependency
            // is raised here.
            if (propertyName == nameof(Body)) Raise(nameof(CanSubmit));
            return true;
        }

        private void Raise(string? propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
