using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using DALVINOR.MAP.Core.Notifications;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    public class DeviceRegistrationTests
    {
        private static List<ValidationResult> Validate(DeviceRegistration registration)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(registration, new ValidationContext(registration), results, true);
            return results;
        }

        [Fact]
        public void A_location_needs_both_coordinates()
        {
            var registration = new DeviceRegistration { Handle = "h", Template = "t", Latitude = 40.1 };

            var result = Assert.Single(Validate(registration));

            Assert.Equal(new[] { nameof(DeviceRegistration.Longitude) }, result.MemberNames);
            registration.Longitude = -75.2;
            Assert.Empty(Validate(registration));
        }

        [Fact]
        public void Handle_and_template_are_required()
        {
            var results = Validate(new DeviceRegistration());

            Assert.Equal(2, results.Count);
        }
    }
}
