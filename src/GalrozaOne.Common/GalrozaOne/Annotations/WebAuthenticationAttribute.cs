using System;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Marks a method requiring that HTTP requests are authenticated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WebAuthenticationAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets a value indicating whether this interface requires authentication.
        /// Default is true.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this interface requires authentication; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresAuthentication { get; set; } = true;
        /// <summary>
        /// Gets or sets a value indicating whether to allow the request to reuse a
        /// authenticated session.
        /// </summary>
        /// <value>
        /// <c>true</c> to allow; otherwise, <c>false</c>.
        /// </value>
        public bool AllowSession { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to authenticate local users.
        /// </summary>
        /// <value>
        /// <c>true</c> if authentication local users; otherwise, <c>false</c>.
        /// </value>
        public bool AllowLocalAnonymous { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether account ancestors are authorized.
        /// Default is false.
        /// </summary>
        public bool AuthorizeAccountAncestors { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether account descendants are authorized.
        /// Default is false.
        /// </summary>
        public bool AuthorizeAccountDescendants { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to authorize servers.
        /// Default is true.
        /// </summary>
        /// <value>
        /// <c>true</c> to authorize servers; otherwise, <c>false</c>.
        /// </value>
        public bool AuthorizeServer { get; set; } = true;
        /// <summary>
        /// Gets or sets a value indicating whether to authorize account on other domains.
        /// Default is false.
        /// </summary>
        public bool AuthorizeOtherDomain { get; set; }
    }
}
