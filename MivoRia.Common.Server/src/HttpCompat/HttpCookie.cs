using System;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// Cookie data handed to a response adapter's AddCookie; the in-memory response adapter ignores
    /// it.
    /// </summary>
    public class HttpCookie
    {
        /// <summary>
        /// Name of the cookie
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Value of the cookie
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Expiration date of the cookie
        /// </summary>
        public DateTime Expires { get; set; }
        /// <summary>
        /// Cookie should only be sent over a secure (https) connection when set to true
        /// </summary>
        public bool Secure { get; set; }
        /// <summary>
        /// Cookie SameSite mode
        /// </summary>
        public SameSiteMode SameSite { get; set; }

        /// <summary>
        /// Expires, Secure and SameSite keep their default values unless set after construction.
        /// </summary>
        public HttpCookie(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
