/*
 * Carries a mobile app user's identifier together with first and last name.
 */
using System;

namespace Synotec.Common.ServiceModel.Mobile
{
    public class AppUserInfo
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
