using CommunityToolkit.Mvvm.ComponentModel;
using drarenix.PCList.Classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace drarenix.PCList.ViewModels
{
    public partial class CredentialViewModel : ObservableObject
    {
        /// <summary>
        /// Gets or sets the search text used to filter the credentials.
        /// </summary>
        [ObservableProperty]
        public partial string SearchText { get; set; } = string.Empty;

        /// <summary>
        /// Holds the same credential objects as the source list, so membership and position checks
        /// in Refresh work by reference.
        /// </summary>
        public ObservableCollection<NetworkDeviceCredentials> FilteredCredentials { get; } = [];

        /// <summary>
        /// Subscribes to the credential list and builds the initial filtered view.
        /// </summary>
        public CredentialViewModel()
        {
            // Subscribing here ties this view model's lifetime to the static credential list until
            // Cleanup is called.
            CredentialListManager.Credentials.CollectionChanged += OnSourceCollectionChanged;
            Refresh();
        }

        /// <summary>
        /// Handles changes of the source credential collection.
        /// </summary>
        private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Refresh();

        /// <summary>
        /// Unsubscribes from the credential collection.
        /// Must be called when the backing page is disposed to prevent memory leaks.
        /// </summary>
        public void Cleanup() => CredentialListManager.Credentials.CollectionChanged -= OnSourceCollectionChanged;
        /// <summary>
        /// Rebuilds the filtered list from the credential list and the search text.
        /// </summary>
        private void Refresh()
        {
            // Filtering starts from the full source list; a blank or whitespace-only search shows
            // every credential.
            var filtered = CredentialListManager.Credentials.AsEnumerable();
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                var q = SearchText.Trim();
                // Matches the trimmed query case-insensitively against any of the four text
                // fields.
                filtered = filtered.Where(c =>
                    c.Name.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    c.Username.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    c.Domain.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    c.Description.Contains(q, StringComparison.OrdinalIgnoreCase));
            }

            // Sorting by name uses the current culture's ordering.
            var sorted = filtered.OrderBy(c => c.Name).ToList();

            // Keep the filtered collection in sync with the sorted result.
            for (int i = FilteredCredentials.Count - 1; i >= 0; i--)
                if (!sorted.Contains(FilteredCredentials[i]))
                    FilteredCredentials.RemoveAt(i);

            // Rebuilds order in place instead of clearing, so bound controls get small moves
            // rather than a full reset.
            for (int i = 0; i < sorted.Count; i++)
            {
                if (i < FilteredCredentials.Count)
                {
                    // When a different item sits at this slot, the sorted item is pulled from its
                    // later position and inserted here; earlier slots are already final.
                    if (!ReferenceEquals(FilteredCredentials[i], sorted[i]))
                    {
                        FilteredCredentials.Remove(sorted[i]);
                        FilteredCredentials.Insert(i, sorted[i]);
                    }
                }
                else
                {
                    // Items past the current count are new matches and are appended in sorted
                    // order.
                    FilteredCredentials.Add(sorted[i]);
                }
            }
        }

        /// <summary>
        /// Each keystroke in the search box reruns the whole filter and sort.
        /// </summary>
        partial void OnSearchTextChanged(string value) => Refresh();
    }
}
