/*
 * A user record that holds profile, contact, verification, location, consent, deletion and
 * suspension fields as settable properties, with a few read-only views derived from them.
 * UploadedAt keeps its value as text in UploadedAtString and parses it back on each read.
 * ProfileImagePath and DisplayName give fallbacks when stored values are empty.
 */
using System;

namespace LORNEZA
{
    public class Users
    {
        public int Id { get; set; }

        public string Name { get; set; }
        public string Surname { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }
        public string LinkedAccountEmail { get; set; }

        public string UserName { get; set; }

        public string PhoneNumber { get; set; }

        public string Password { get; set; }

        public string ProfilePicture { get; set; } = "";

        public DateTime DateOfBirth { get; set; }

        public string VerificationCode { get; set; }
        public bool IsVerified { get; set; }
        public bool IsLoggedIn { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsInvisible { get; set; }
        public string Videos { get; set; } = "";
        public DateTime Timestamp { get; set; }

        // --- Legal / consent ---
        public string AcceptedTermsVersion { get; set; }
        public string AcceptedPrivacyVersion { get; set; }
        public DateTime? AcceptedAt { get; set; }
        public string AcceptedFromIp { get; set; }
        public bool AgeConfirmed { get; set; }

        // --- Deletion lifecycle ---
        public DateTime? DeletionRequestedAt { get; set; }
        public DateTime? DeletionScheduledFor { get; set; }
        public string DeletionStatus { get; set; }

        public bool IsSuspended { get; set; }
        public DateTime? SuspendedAt { get; set; }
        public string SuspendReason { get; set; }

        // --- Auth backend ---
        public string FirebaseUid { get; set; }

        public string FilePath { get; set; } = "";


        public string Location { get; set; } = "";
        public bool IsLocationAvailable { get; set; }
        /// <summary>
        /// Read-only alias of Timestamp, so it changes whenever Timestamp is set.
        /// </summary>
        public DateTime UploadTime => Timestamp;
        public string DistanceText { get; set; } = "";

        public string UploadedAtString { get; set; }
        public DateTime UploadedAt
        {
            // If UploadedAtString is null or cannot be parsed, this returns the current UTC time
            // without raising an error, so two reads can differ.
            get => DateTime.TryParse(UploadedAtString, out var dt) ? dt : DateTime.UtcNow;
            // Keeps only whole seconds on a 24-hour clock with no zone. For example, 17:07:09.5 is
            // stored as "17:07:09", so fractions are lost on a round trip.
            set => UploadedAtString = value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Uses the fixed default file name when ProfilePicture is null or empty.
        /// </summary>
        public string ProfileImagePath => !string.IsNullOrEmpty(ProfilePicture) ? ProfilePicture : "default_profile.png";
        /// <summary>
        /// With FullName empty, Name "Ana" and Surname null, this gives "Ana " trimmed to "Ana".
        /// With both names null the result is "".
        /// </summary>
        public string DisplayName => !string.IsNullOrEmpty(FullName) ? FullName : (Name + " " + Surname).Trim();
    }
}
