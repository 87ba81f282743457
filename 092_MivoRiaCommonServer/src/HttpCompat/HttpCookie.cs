using System;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// Simple http cookie class customized to be able 
    /// to insert an "expires" value.
    /// </summary>
    public class HttpCookie
    {
        /// <summary>
        /// Gets or sets the cookie name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the cookie value.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Gets or sets the expiration time for the cookie.
        /// </summary>
        public DateTime Expires { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the cookie has been negotiated using HTTPS, otherwise
        /// returns false if negotiated otherwise.
        /// </summary>
        public bool Secure { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this cookie is “same-site” - only sent for "same-site" or "legal"
        /// cross-site requests (intended to cover links initiated from an non-cookie source, for example 
        /// from email or browser favorites or bookmarks).
        /// </summary>
        public SameSiteMode SameSite { get; set; }

        /// <summary>
        /// Initializes a HttpCookie with default values.
        /// </summary>
        /// <param name="name">Name of the cookie value.</param>
        /// <param name="value">Value of the cookie value.</param>
        public HttpCookie(string name, string value)
        {
            // Expires defaults to DateTime.MinValue and SameSite to the enum's zero member;
            // neither is set here.
            Name = name;
            Value = value;
        }
    }
}
