/*
 * Holds the fields of the add or edit credential dialog and turns them into a credential on save.
 * The parameterless constructor starts blank for a new entry, while the other copies a
 * credential's values in and keeps it. TrySave checks the name, converts the type text back to the
 * enum, and either writes into the kept credential or builds a new one, exposing it as Result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using drarenix.PCList.Classes;
using System;
using System.Linq;

namespace drarenix.PCList.ViewModels
{
    public partial class EditCredentialViewModel : ObservableObject
    {
        /// <summary>
        /// Set only by the edit constructor; its presence makes TrySave update in place instead of
        /// creating.
        /// </summary>
        private readonly NetworkDeviceCredentials? _existing;
        [ObservableProperty]
        public partial string Name { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string Description { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string Username { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string Password { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string Domain { get; set; } = string.Empty;

        /// <summary>
        /// Kept as the enum member's name, so the default must be text that Enum.Parse in TrySave
        /// accepts.
        /// </summary>
        [ObservableProperty]
        public partial string CredentialType { get; set; } = Classes.CredentialTypes.Windows.ToString();

        [ObservableProperty]
        public partial string? ValidationError { get; set; }

        /// <summary>
        /// Uses the same ToString names as the edit constructor and TrySave, so any item chosen
        /// from this list parses back to its enum value.
        /// </summary>
        public string[] CredentialTypeItems { get; } =
            Enum.GetValues<Classes.CredentialTypes>().Select(t => t.ToString()).ToArray();

        public string DialogTitle { get; }
        /// <summary>Populated on successful save; null on cancel.</summary>
        public NetworkDeviceCredentials? Result { get; private set; }

        /// <summary>Add mode.</summary>
        public EditCredentialViewModel()
        {
            DialogTitle = "Add Credential";
        }

        /// <summary>Edit mode — populates fields from the supplied credential.</summary>
        public EditCredentialViewModel(NetworkDeviceCredentials credential)
        {
            DialogTitle    = "Edit Credential";
            _existing      = credential;
            Name           = credential.Name;
            Description    = credential.Description;
            Username       = credential.Username;
            Password       = credential.Password;
            Domain         = credential.Domain;
            CredentialType = credential.CredentialType.ToString();
        }

        /// <summary>
        /// Validates input and builds <see cref="Result"/>.
        /// Returns false and sets <see cref="ValidationError"/> when validation fails.
        /// </summary>
        public bool TrySave()
        {
            // A name of only spaces fails here; Result keeps whatever it held before, which is
            // null if no save has succeeded.
            if (string.IsNullOrWhiteSpace(Name))
            {
                ValidationError = "Name is required.";
                return false;
            }

            ValidationError = null;

            // Enum.Parse throws if CredentialType is not a member name, for example text not taken
            // from CredentialTypeItems.
            var credType = Enum.Parse<Classes.CredentialTypes>(CredentialType);

            if (_existing is not null)
            {
                // The caller's credential object changes here directly; only Name is trimmed, and
                // the other fields are stored exactly as typed.
                _existing.Name           = Name.Trim();
                _existing.Description    = Description;
                _existing.Username       = Username;
                _existing.Password       = Password;
                _existing.Domain         = Domain;
                _existing.CredentialType = credType;
                Result = _existing;
            }
            else
            {
                Result = new NetworkDeviceCredentials
                {
                    Name           = Name.Trim(),
                    Description    = Description,
                    Username       = Username,
                    Password       = Password,
                    Domain         = Domain,
                    CredentialType = credType
                };
            }

            return true;
        }
    }
}
