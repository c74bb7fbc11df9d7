using System.Reflection;

namespace GalrozaOne.Net.Http.Rest
{
    /// <summary>
    /// A REST parameter definition
    /// </summary>
    public class RestParameter
    {
        /// <summary>
        /// The parameter name
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// if set to <c>true</c> [followed by slash].
        /// </summary>
        private readonly bool _followsSlash;

        /// <summary>
        /// Initializes a new instance of the <see cref="RestParameter" /> class.
        /// </summary>
        public RestParameter(string name, bool followsSlash)
        {
            // The name is kept as given; no trimming or case folding is done here.
            _name = name;
            // Records whether this parameter comes right after a slash in the route pattern, as
            // the field comment describes.
            _followsSlash = followsSlash;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name => _name;

        /// <summary>
        /// Gets a value indicating whether [follows slash].
        /// </summary>
        /// <value>
        /// <c>true</c> if [follows slash]; otherwise, <c>false</c>.
        /// </value>
        public bool FollowsSlash => _followsSlash;

        /// <summary>
        /// Determines whether the specified parameter is out (or byref).
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if the specified parameter is out parameter; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsOutParameter(ParameterInfo parameter)
        {
            // out
            if (parameter.IsOut)
                return true;
            // ref
            if (parameter.ParameterType.IsByRef)
                return true;
            // Ref parameters are reported as out too, because a byref parameter carries a value
            // back to the caller as well as taking one in.
            return false;
        }

        /// <summary>
        /// Determines whether the specified parameter is in.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if the specified parameter is in; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsInParameter(ParameterInfo parameter)
        {
            // Only a true out parameter is excluded, so a ref parameter counts as both in and out
            // and receives a value from the request.
            if (parameter.IsOut)
                return false;
            return true;
        }
    }
}
