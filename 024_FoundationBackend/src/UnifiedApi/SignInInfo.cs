using System.Runtime.Serialization;

namespace Foundation.UnifiedApi
{
    /// <summary>
    /// The credentials of a sign-in.
    /// </summary>
    [DataContract]
    public sealed class SignInInfo
    {
        [DataMember(Name = "login")]
        public string Login { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }
    }
}
