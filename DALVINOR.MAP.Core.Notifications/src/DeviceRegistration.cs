/*
 * Holds one device's push registration and checks it with data annotations: Handle and Template
 * are required, and a class-level rule requires Latitude and Longitude to be given together or
 * both left null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DALVINOR.MAP.Core.Notifications
{
    [CustomValidation(typeof(DeviceRegistration), nameof(ValidateLatLong), ErrorMessage = "Lat/Long are invalid.")]
    public class DeviceRegistration
    {
        public string RegistrationId { get; set; }
        public DevicePlatform Platform { get; set; }
        [Required]
        public string Handle { get; set; }
        public List<string> Tags { get; set; }
        public string EmployeeId { get; set; }
        /// <summary>
        /// Left unset, this is zero, which matches no NotificationKind member.
        /// </summary>
        public NotificationKind NotificationType { get; set; }
        [Required]
        public string Template { get; set; }
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public bool WebcastNotifications { get; set; }
        public bool HotelSurveyNotifications { get; set; }
        public string RegistrationError { get; set; }

        /// <summary>
        /// Called through the class attribute; each failing branch names the missing coordinate as
        /// the member in error, e.g. Latitude 51.5 with no Longitude fails on Longitude.
        /// </summary>
        public static ValidationResult ValidateLatLong(DeviceRegistration target) {
            string formatLatLongErrorMessage(string leftProp, string rightProp) {
                return $"If {leftProp} is specified then {rightProp} must also be specified. Otherwise, both are null.";
            }
            if (target.Latitude.HasValue) {
                if (!target.Longitude.HasValue) {
                    return new ValidationResult(formatLatLongErrorMessage(nameof(target.Latitude), nameof(target.Longitude)), new string[] { nameof(target.Longitude) });
                }
            }
            if (target.Longitude.HasValue) {
                if (!target.Latitude.HasValue) {
                    return new ValidationResult(formatLatLongErrorMessage(nameof(target.Longitude), nameof(target.Latitude)), new string[] { nameof(target.Latitude) });
                }
            }
            // Both set, or both null, passes; coordinate ranges are not checked here.
            return ValidationResult.Success;
        }
    }
}
