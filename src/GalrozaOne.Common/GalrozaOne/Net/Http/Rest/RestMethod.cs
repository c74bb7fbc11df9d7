using GalrozaOne.Annotations;
using GalrozaOne.Convert;
using GalrozaOne.Drawing;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.Text;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace GalrozaOne.Net.Http.Rest;

/// <summary>
/// Method information on a class usable with REST.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{Verb} {PathAndQuery} --> {Method}")]
public class RestMethod
{
    private readonly IDictionary<string, RestMethodParameterType>? _parameterTypes;
    private readonly ISet<string> _pathParameters = new HashSet<string>(RestStringComparer.Default);
    private readonly object _instance;
    private readonly MethodInfo _method;
    private readonly string _verb;
    private readonly string _pathAndQuery;
    private readonly string _path;
    private readonly string? _query;
    private readonly RestMethodAuthenticationType _authenticationType;
    private readonly TimeSpan? _expiresAfter;

    private static MultiConverter? _httpConverter;
    private (Regex regex, IList<RestParameter> parameters) _parsedRegex;
    private int? _lengthLevelNullable;

    /// <summary>
    /// Initializes a new instance of the <see cref="RestMethod"/> class.
    /// </summary>
    /// <param name="instance">The instance.</param>
    /// <param name="method">The method.</param>
    /// <param name="verb">The verb.</param>
    /// <param name="path">The path.</param>
    /// <param name="authenticationType">Type of the authentication.</param>
    /// <param name="parameterTypes">The parameter types.</param>
    public RestMethod(object instance, MethodInfo method, string verb, string path, RestMethodAuthenticationType authenticationType, IDictionary<string, RestMethodParameterType> parameterTypes = null)
    {
        _parameterTypes = parameterTypes;
        _instance = instance;
        _method = method;
        _verb = verb;
        _pathAndQuery = path;
        var pathAndQuery = GetPathAndQuery(path);
        _path = pathAndQuery.path;
        _query = pathAndQuery.query;
        _authenticationType = authenticationType;
        // some parameters cannot be in query: string[], EntryPath
        foreach (var parameter in method.GetParameters())
        {
            if (parameter.ParameterType != typeof(string[])
                && parameter.ParameterType != typeof(EntryPath))
                continue;
            var parameterName = GetParameterName(parameter);
            _pathParameters.Add(parameterName);
        }
        // cache
        var webcacheAttribute = method.GetCustomAttribute<WebCacheAttribute>();
        _expiresAfter = webcacheAttribute?.Duration;
    }

    private static readonly IDictionary<Type, UriTemplateMembers?> _knownWebMethodAttributeInfos = new Dictionary<Type, UriTemplateMembers?>();

    /// <summary>
    /// Gets the service instance.
    /// </summary>
    public object Instance => _instance;

    /// <summary>
    /// Gets the method.
    /// </summary>
    public MethodInfo Method => _method;

    /// <summary>
    /// Gets the verb.
    /// </summary>
    public string Verb => _verb;

    /// <summary>
    /// Gets the path and query.
    /// </summary>
    public string PathAndQuery => _pathAndQuery;

    /// <summary>
    /// Gets the path.
    /// </summary>
    public string Path => _path;

    /// <summary>
    /// Gets the query.
    /// </summary>
    public string? Query => _query;

    /// <summary>
    /// Gets the type of the authentication.
    /// </summary>
    public RestMethodAuthenticationType AuthenticationType => _authenticationType;

    /// <summary>
    /// Gets the cache duration.
    /// </summary>
    public TimeSpan? ExpiresAfter => _expiresAfter;

    private sealed class UriTemplateMembers
    {
        private readonly MemberInfo? _uriTemplate;
        private readonly MemberInfo? _method;
        private readonly MemberInfo? _requiresAuthentication;
        private readonly MemberInfo? _allowSession;
        private readonly MemberInfo? _allowLocalAnonymous;
        public UriTemplateMembers(MemberInfo uriTemplate, MemberInfo method, MemberInfo requiresAuthentication, MemberInfo allowSession, MemberInfo allowLocalAnonymous)
        {
            _uriTemplate = uriTemplate;
            _method = method;
            _requiresAuthentication = requiresAuthentication;
            _allowSession = allowSession;
            _allowLocalAnonymous = allowLocalAnonymous;
        }

        public string? GetUriTemplate(Attribute attribute)
        {
            if( _uriTemplate != null)
                return (string?)_uriTemplate.GetMemberValue(attribute);
            return null;
        }

        /// <summary>
        /// A Method member that is present but holds null yields "GET", while a missing member
        /// yields null so another attribute can supply the verb.
        /// </summary>
        public string? GetMethodVerb(Attribute attribute)
        {
            if (_method != null)
                return (string?)_method.GetMemberValue(attribute) ?? "GET";
            return null;
        }

        public bool? GetRequiresAuthentication(Attribute attribute)
        {
            if (_requiresAuthentication != null)
                return (bool)_requiresAuthentication.GetMemberValue(attribute);
            return null;
        }

        public bool? GetAllowSession(Attribute attribute)
        {
            if (_allowSession != null)
                return (bool)_allowSession.GetMemberValue(attribute);
            return null;
        }

        public bool? GetAllowLocalAnonymous(Attribute attribute)
        {
            if (_allowLocalAnonymous != null)
                return (bool)_allowLocalAnonymous.GetMemberValue(attribute);
            return null;
        }
    }

    /// <summary>
    /// Attribute types are examined once and cached under a lock, including a null result for types
    /// that are not web-method attributes, so later calls skip the reflection.
    /// </summary>
    private static UriTemplateMembers? GetOrCacheWebMethodAttributeInfo(Attribute a)
    {
        lock (_knownWebMethodAttributeInfos)
        {
            var type = a.GetType();
            if (!_knownWebMethodAttributeInfos.TryGetValue(type, out UriTemplateMembers? result))
                _knownWebMethodAttributeInfos[type] = result = CreateCommonInfo(type);

            return result;
        }
    }

    /// <summary>
    /// Attributes are recognized by member names rather than by type, so any attribute exposing at
    /// least one of these five members counts. GetMember returns every member with the name, so an
    /// overloaded name makes SingleOrDefault throw.
    /// </summary>
    private static UriTemplateMembers? CreateCommonInfo(Type type)
    {
        var uriTemplate = type.GetMember("UriTemplate").SingleOrDefault();
        var method = type.GetMember("Method").SingleOrDefault();
        var requiresAuthentication = type.GetMember("RequiresAuthentication").SingleOrDefault();
        var allowSession = type.GetMember("AllowSession").SingleOrDefault();
        var allowLocalAnonymous = type.GetMember("AllowLocalAnonymous").SingleOrDefault();
        // if we have none of the attributes, we don't have a WebMethod attribute
        if (uriTemplate == null && method == null && requiresAuthentication == null && allowSession == null && allowLocalAnonymous == null)
            return null;
        return new UriTemplateMembers(uriTemplate, method, requiresAuthentication, allowSession, allowLocalAnonymous);
    }

    /// <summary>
    /// Creates a <see cref="RestMethod" /> out of a method.
    /// </summary>
    /// <param name="instance">The service instance.</param>
    /// <param name="methodInfo">The method information.</param>
    /// <returns>
    /// The built
    /// <see cref="RestMethod" />
    /// </returns>
    public static RestMethod FromMethod(object instance, MethodInfo methodInfo) => FromWebMethod(instance, methodInfo);

    /// <summary>
    /// Gets the name of the parameter.
    /// </summary>
    /// <param name="parameterInfo">This parameter.</param>
    /// <returns></returns>
    public static string GetParameterName(ParameterInfo parameterInfo)
    {
        // A MessageParameter attribute overrides the declared name, and the name "_" maps to null.
        var parameterAttribute = parameterInfo.GetCustomAttribute<MessageParameterAttribute>();
        if (parameterAttribute == null)
            return parameterInfo.Name;
        var name = parameterAttribute.Name;
        return name == "_" ? null : name;
    }

    /// <summary>
    /// Gets the type of the parameter.
    /// </summary>
    /// <param name="parameterName">Name of the parameter.</param>
    /// <returns></returns>
    public RestMethodParameterType? GetParameterType(string parameterName)
    {
        if (_parameterTypes == null || parameterName == null)
            return null;
        if (_parameterTypes.TryGetValue(parameterName, out RestMethodParameterType type))
            return type;
        return null;
    }

    /// <summary>
    /// Gets the HTTP converter (used for getting arguments from query string).
    /// </summary>
    /// <value>
    /// The HTTP converter.
    /// </value>
    public static MultiConverter HttpConverter
    {
        get
        {
            // Built on first use and shared by all instances; the converters added after the known
            // set cover types read from URIs and query strings.
            if (_httpConverter == null)
            {
                _httpConverter = new MultiConverter();
                _httpConverter.Add(Converters.GetKnownConverters(CultureInfo.InvariantCulture).ToArray());
                _httpConverter.Add(Converters.UriXString);
                _httpConverter.Add(Converters.TimeSpanXString);
                _httpConverter.Add(Converters.DateTimeXIsoString);
                _httpConverter.Add(Converters.DateTimeOffsetXIsoString);
                _httpConverter.Add(Converters.EnumXAny);
                _httpConverter.Add<string, EntryPath>(a => EntryPath.FromUriOrCurrentPlatform(a));
                _httpConverter.Add<EntryPath, string>(a => a.ToPlatformOrUri());
                _httpConverter.Add<string, Urish>(a => new Urish(a));
                _httpConverter.Add<Urish, string>(a => a.Uri.ToString());
                // A color string RgbColor cannot parse becomes a FormatException instead of a null
                // value.
                _httpConverter.Add<string, RgbColor>(a => RgbColor.FromString(a) ?? throw new FormatException());
                _httpConverter.Add<RgbColor, string>(a => a.ToHexString(true));
                _httpConverter.Add<string, byte[]>(a => a.Base64ToBytes());
                _httpConverter.Add<byte[], string>(a => a.ToBase64String());
                // ISO 8601 parsing is tried before the HTTP date format, and text neither accepts
                // raises FormatException.
                _httpConverter.Add<string, DateTime>(a => DateTimeUtility.TryParseIso(a) ?? HttpDate.TryParse(a) ?? throw new FormatException());
            }
            return _httpConverter;
        }
    }

    /// <summary>
    /// Determines whether the specified type is a "raw" type (byte[] or data contract with empty name).
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>
    ///   <c>true</c> if the specified type is raw; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsRaw(Type type)
    {
        if (type == typeof(byte[]))
            return true;
        if (type == typeof(Stream))
            return true;
        var dataContract = type.GetCustomAttribute<DataContractAttribute>();
        if (dataContract != null)
        {
            if (dataContract.Name == "")
                return true;
        }
        return false;
    }

    /// <summary>
    /// Converts to literal.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <param name="parameterType">Type of the parameter.</param>
    /// <returns></returns>
    public static string ToLiteral(object parameter, Type parameterType = null) => LiteralParameter.ToString(parameter, parameterType, HttpConverter);

    /// <summary>
    /// Gets the parameter from literal.
    /// </summary>
    /// <param name="literal">The literal.</param>
    /// <param name="parameterType">Type of the parameter.</param>
    /// <returns></returns>
    public static object? FromLiteral(string? literal, Type parameterType) => LiteralParameter.FromString(literal, parameterType, HttpConverter);

    /// <summary>
    /// Creates a <see cref="RestMethod" /> out of a method.
    /// </summary>
    /// <param name="instance">The service instance.</param>
    /// <param name="methodInfo">The method information.</param>
    /// <returns>
    /// The built
    /// <see cref="RestMethod" />
    /// </returns>
    public static RestMethod FromWebMethod(object instance, MethodInfo methodInfo)
    {
        // Several recognized attributes can sit on one method; for each setting below the first
        // attribute that supplies a value wins.
        var knownAttributes = methodInfo.GetCustomAttributes(true).OfType<Attribute>()
            .Select(a => new { Attribute = a, AttributeInfo = GetOrCacheWebMethodAttributeInfo(a) })
            .Where(a => a.AttributeInfo != null).ToArray();
        // Methods without any recognized attribute are not exposed and give null rather than an
        // exception.
        if (knownAttributes.Length == 0)
            return null;

        var uriTemplate = knownAttributes.Select(a => a.AttributeInfo.GetUriTemplate(a.Attribute)).FirstOrDefault(a => a != null);
        if (uriTemplate == null)
            throw new InvalidOperationException("E3125: the method " + methodInfo.Name + " does not have an UriTemplate");

        var method = knownAttributes.Select(a => a.AttributeInfo.GetMethodVerb(a.Attribute)).FirstOrDefault(a => a != null) ?? "GET";

        // Authentication defaults to required when no attribute says otherwise, and local
        // anonymous access and sessions default to off.
        var requiresAuthentication = knownAttributes.Select(a => a.AttributeInfo.GetRequiresAuthentication(a.Attribute)).FirstOrDefault(a => a.HasValue)
            ?? true;
        var authenticateAsLocal = knownAttributes.Select(a => a.AttributeInfo.GetAllowLocalAnonymous(a.Attribute)).FirstOrDefault(a => a.HasValue)
            ?? false;
        var allowSession = knownAttributes.Select(a => a.AttributeInfo.GetAllowSession(a.Attribute)).FirstOrDefault(a => a.HasValue)
            ?? false;

        // When authentication is required, AllowLocalAnonymous takes precedence over AllowSession,
        // and WwwAuthenticate applies when neither is set.
        var authenticationType = requiresAuthentication ?
            (authenticateAsLocal ? RestMethodAuthenticationType.AnonymousLocalOrWwwAuthenticate : (allowSession ? RestMethodAuthenticationType.Session : RestMethodAuthenticationType.WwwAuthenticate))
            : RestMethodAuthenticationType.None;

        // Placeholders positioned after the first '?' are query parameters; those before it, or
        // with no '?' at all, belong to the path.
        var queryIndex = uriTemplate.IndexOf("?");
        var parameterTypes = new Dictionary<string, RestMethodParameterType>();
        foreach (var parameter in methodInfo.GetParameters())
        {
            var name = GetParameterName(parameter);
            if (name == null)
                continue;
            var parameterIndex = uriTemplate.IndexOf("{" + name + "}", StringComparison.Ordinal);
            RestMethodParameterType parameterType;
            if (parameterIndex < 0)
            {
                // A parameter whose name contains ':' is not looked up in the template and is
                // classed as Special.
                if (name.Contains(':'))
                    parameterType = RestMethodParameterType.Special;
                else
                {
                    // A "{/name}" placeholder also marks a path part; a parameter found in neither
                    // form is read from the body.
                    parameterIndex = uriTemplate.IndexOf("{/" + name + "}", StringComparison.Ordinal);
                    if (parameterIndex < 0)
                        parameterType = RestMethodParameterType.Body;
                    else
                        parameterType = RestMethodParameterType.PathPart;
                }
            }
            else
            {
                if (queryIndex >= 0 && parameterIndex > queryIndex)
                    parameterType = RestMethodParameterType.QueryParameter;
                else
                    parameterType = RestMethodParameterType.PathPart;
            }
            parameterTypes[name] = parameterType;
        }
        return new RestMethod(instance, methodInfo, method, uriTemplate, authenticationType, parameterTypes);
    }

    /// <summary>
    /// Parses the web request URI to get parameter values.
    /// </summary>
    /// <param name="verb">HTTP request method name.</param>
    /// <param name="path">Web request URI path, e.g. "/WcfRestService1/Service1.svc/Key/KeyValue".</param>
    /// <param name="query">Web request query (without question mark), e.g. search=value".</param>
    /// <returns>Parsed parameter value</returns>
    /// <exception cref="FormatException">If the request could be parsed</exception>
    public IDictionary<string, RestArgument> WebMatches(string verb, string path, string query) => WebMatchesEx(verb, path, query);

    /// <summary>
    /// Parses the web request URI to get parameter values.
    /// This version is not regular expression based.
    /// </summary>
    /// <param name="verb">HTTP request method name.</param>
    /// <param name="path">Web request URI path, e.g. "/WcfRestService1/Service1.svc/Key/KeyValue".</param>
    /// <param name="query">Web request query (without question mark), e.g. search=value".</param>
    /// <returns>
    /// Parsed parameter value.
    /// </returns>
    public IDictionary<string, RestArgument> WebMatchesParsing(string verb, string path, string query)
    {
        if (verb != Verb)
            return null;
        IDictionary<string, RestArgument> result;
        var parameterStart = PathAndQuery.IndexOf('?');
        var uriTemplatePath = parameterStart < 0 ? PathAndQuery : PathAndQuery.Substring(0, parameterStart);
        var braceIndex = uriTemplatePath.IndexOf('{');
        if (braceIndex < 0)
        {
            // special case where there is no parameter...
            if (uriTemplatePath != path)
                return null;
            result = new Dictionary<string, RestArgument>(RestStringComparer.Default);
        }
        else
        {
            // A trailing slash must be present on both the request and the template or on neither.
            if (path.EndsWith("/") != PathAndQuery.EndsWith("/"))
                return null;
            // A dash before the first placeholder skips the literal prefix check, so
            // "/echoes-data" may still be handled by a template starting "/echoes"; otherwise the
            // text before the first brace must match case-insensitively.
            var dashPosition = path.IndexOf('-');
            // dash in path
            // this is usually a protocol indication, so it can follow the first name
            // i.e /echoes-data --> /echoes
            if (dashPosition < 0 || dashPosition > braceIndex)
            {
                // Guards the Substring below, which would throw if the path were shorter than the
                // literal prefix.
                if (path.Length < braceIndex)
                    return null;
                if (!RestStringComparer.Default.Equals(uriTemplatePath.Substring(0, braceIndex), path.Substring(0, braceIndex)))
                    return null;
            }
            var pathSegments = uriTemplatePath.Split('/');
            var pathMatch = path.Split('/');
            result = WebMatchesParsing(pathSegments, 0, pathMatch, 0);
            if (result == null)
                return null;
        }
        // now match parameters
        if (!query.IsNullOrEmpty())
        {
            var parameters = query.Split('&');
            var uriTemplateParameters = (parameterStart < 0 ? "" : PathAndQuery.Substring(parameterStart + 1)).Split('&');
            foreach (var parameter in parameters)
            {
                // Each request parameter takes its value from the first template entry that
                // accepts it; request parameters matching none are ignored.
                var templateParameterTuple = uriTemplateParameters.Select(a => UnescapeBrace(a, parameter)).FirstOrDefault(a => a.name != null);
                if (templateParameterTuple.name != null)
                    result[templateParameterTuple.name] = new RestArgument(templateParameterTuple.value);
            }
        }
        return result;
    }

    /// <summary>
    /// Backtracking matcher: each template segment consumes one request segment, or for
    /// multi-segment parameters any number up to the rest, and the first split letting the
    /// remaining segments match wins. With template "/files/{path}/info" and request
    /// "/files/a/b/info", a multi-segment path yields "a/b".
    /// </summary>
    private IDictionary<string, RestArgument> WebMatchesParsing(string[] pathSegments, int pathSegmentIndex, string[] pathMatch, int pathMatchIndex)
    {
        // now we go along those two sets and try to match templates with the real URI
        // left is what we have as a template: parameters must be inferred
        // right is what we are trying to match
        if (pathSegmentIndex >= pathSegments.Length)
        {
            if (pathMatchIndex >= pathMatch.Length)
                return new Dictionary<string, RestArgument>(RestStringComparer.Default);
            return null;
        }
        if (pathMatchIndex >= pathMatch.Length)
            return null;
        var left = pathSegments[pathSegmentIndex];
        // unnamed? then it should be a match
        var leftParameter = TryParseParameters(left);
        if (leftParameter == null)
        {
            if (!RestStringComparer.Default.Equals(pathMatch[pathMatchIndex], left))
                return null;
            return WebMatchesParsing(pathSegments, pathSegmentIndex + 1, pathMatch, pathMatchIndex + 1);
        }
        // A multi-segment parameter may extend to the end of the request; other parameters are
        // limited to one segment.
        var subPath = _pathParameters.Contains(leftParameter.GetName(), StringComparer.OrdinalIgnoreCase)
            ? pathMatch.Length
            : pathMatchIndex + 1;

        for (var i = pathMatchIndex + 1; i <= subPath; i++)
        {
            var result = WebMatchesParsing(pathSegments, pathSegmentIndex + 1, pathMatch, i);
            if (result != null)
            {
                // The captured segments are joined back with '/' and the template's literal prefix
                // and suffix are stripped; a mismatch of either rejects this split and the loop
                // tries a longer one.
                var value = SubstringParameters(leftParameter, string.Join("/", pathMatch, pathMatchIndex, i - pathMatchIndex));
                if (value != null)
                {
                    // HasNoPrefix is passed along when the placeholder starts the segment with no
                    // literal text before it.
                    result[leftParameter.GetName()] = new RestArgument(value, leftParameter.HasNoPrefix());
                    return result;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Only the first brace pair of a segment is recognized; a segment without a complete pair is
    /// treated as literal text.
    /// </summary>
    private static TemplateSegment TryParseParameters(string left)
    {
        var startBrace = left.IndexOf('{');
        if (startBrace < 0)
            return null;
        var endBrace = left.IndexOf('}', startBrace);
        if (endBrace < 0)
            return null;
        var pre = left[..startBrace];
        var post = left[(endBrace + 1)..];
        return new TemplateSegment(left.Substring(startBrace + 1, endBrace - startBrace - 1), pre, post);
    }

    private sealed class TemplateSegment
    {
        private readonly string _name;
        private readonly string _pre;
        private readonly string _post;
        public TemplateSegment(string name, string pre, string post)
        {
            _name = name;
            _pre = pre;
            _post = post;
        }

        public string GetName() => _name;
        public string GetPrefix() => _pre;
        public string GetSuffix() => _post;
        public bool HasNoPrefix() => GetPrefix().IsNullOrEmpty();
    }

    /// <summary>
    /// For segment template "id{x}.json" and text "id42.json", prefix "id" and suffix ".json" are
    /// removed, giving "42".
    /// </summary>
    private static string SubstringParameters(TemplateSegment templateParameterInfo, string path)
    {
        if (templateParameterInfo == null)
            return null;
        if (!path.StartsWith(templateParameterInfo.GetPrefix()))
            return null;
        if (!path.EndsWith(templateParameterInfo.GetSuffix()))
            return null;
        return path.Substring(templateParameterInfo.GetPrefix().Length, path.Length - templateParameterInfo.GetSuffix().Length - templateParameterInfo.GetPrefix().Length);
    }

    /// <summary>
    /// The "name={value}" form is tried first; only when the template entry is not in that form
    /// does the generic prefix and suffix extraction run.
    /// </summary>
    private static (string name, string value) UnescapeBrace(string templateParameter, string parameter) => UnescapeQueryParameter(templateParameter, parameter) ?? SubstringQueryParameter(templateParameter, parameter);

    /// <summary>
    /// Template "v{n}" and parameter "v12" give ("n", "12"); a missing prefix or suffix gives
    /// (null, null).
    /// </summary>
    private static (string name, string value) SubstringQueryParameter(string templateParameter, string parameter)
    {
        var startBrace = templateParameter.IndexOf('{');
        if (startBrace < 0)
            return (null, null);
        var endBrace = templateParameter.IndexOf('}', startBrace);
        if (endBrace < 0)
            return (null, null);
        var pre = templateParameter.Substring(0, startBrace);
        if (!parameter.StartsWith(pre))
            return (null, null);
        var post = templateParameter.Substring(endBrace + 1);
        if (!parameter.EndsWith(post))
            return (null, null);
        var name = templateParameter.Substring(startBrace + 1, endBrace - startBrace - 1);
        var value = parameter.Substring(pre.Length, parameter.Length - post.Length - pre.Length);
        return (name, value);
    }

    /// <summary>
    /// Returns null when the template entry is not in "name={x}" form, so the caller falls back,
    /// but returns (null, null) when the form applies and the names differ, so no fallback occurs.
    /// Names compare with RestStringComparer; the returned name is the placeholder without its
    /// closing brace.
    /// </summary>
    private static (string name, string value)? UnescapeQueryParameter(string templateParameter, string parameter)
    {
        if (!templateParameter.EndsWith("}"))
            return null;

        (var name, var templateValueToUnescape) = templateParameter.SplitHalf("={");
        if (templateValueToUnescape == null)
            return null;
        (var nameToCheck, var parameterValue) = parameter.SplitHalf('=');
        if (RestStringComparer.Default.Compare(name, nameToCheck) != 0)
            return (null, null);
        var templateValue = templateValueToUnescape;
        return (templateValue.Substring(0, templateValue.Length - 1), parameterValue);
    }

    /// <summary>
    /// The regex is built lazily from the path only and compiled, because it is reused for every
    /// request tested against this method.
    /// </summary>
    private (Regex regex, IList<RestParameter> parameters) _parsedTemplate
    {
        get
        {
            if (_parsedRegex.regex == null)
                _parsedRegex = GetPathRegex(Path, true);
            return _parsedRegex;
        }
    }

    private Regex GetUriTemplate() => _parsedTemplate.regex;

    internal IList<RestParameter> GetPathParameters() => _parsedTemplate.parameters;

    private int _lengthLevel
    {
        get
        {
            // Slash count of the path, cached; "/a/{b}/c" gives 3.
            if (_lengthLevelNullable == null)
                _lengthLevelNullable = Path.Count(a => a == '/');
            return _lengthLevelNullable.Value;
        }
    }

    /// <summary>
    /// Negated so that ordering ascending by this value puts methods with more path parameters
    /// first.
    /// </summary>
    internal int GetNegatedParameterCount() => -GetPathParameters().Count;

    internal int GetSlashCount() => _lengthLevel;

    /// <summary>
    /// Gets the path and query from the full path
    /// </summary>
    /// <param name="fullPath">The full path</param>
    /// <returns></returns>
    public static (string path, string query) GetPathAndQuery(string fullPath)
    {
        // Only the first '?' splits; any later '?' stays in the query part.
        var queryIndex = fullPath.IndexOf('?');
        if (queryIndex < 0)
            return (fullPath, null);
        return (fullPath.Substring(0, queryIndex), fullPath.Substring(queryIndex + 1));
    }

    /// <summary>
    /// Gets the path regular expression (used for matching the request).
    /// </summary>
    /// <param name="pathAndQuery">The path and query.</param>
    /// <returns></returns>
    public static (Regex regex, IList<RestParameter> parameters) GetPathRegex(string pathAndQuery) => GetPathRegex(pathAndQuery, false);

    /// <summary>
    /// Gets the path regular expression.
    /// </summary>
    /// <param name="uriTemplate">The URI template.</param>
    /// <param name="compiled">if set to <c>true</c> [compiled].</param>
    /// <returns></returns>
    private static (Regex regex, IList<RestParameter> parameters) GetPathRegex(string uriTemplate, bool compiled)
    {
        List<RestParameter>? result = new List<RestParameter>();
        // start with the URI template...
        uriTemplate = uriTemplate.Replace("/", "\\/");
        // ...and replace all template tags with named groups
        uriTemplate = RegexFactory.Replace(uriTemplate, @"\{(?<name>\w+)\}",
            a =>
            {
                var parameterName = a.Groups["name"].Value;
                // uriTemplate here already has "/" replaced by "\/", and the character before the
                // brace is still '/', so the check sees the original slash.
                var followsSlash = a.Index > 0 && uriTemplate[a.Index - 1] == '/';
                result.Add(new RestParameter(parameterName, followsSlash));
                // Each placeholder becomes a greedy named group that can also match '/', so a
                // value may cover several segments.
                return "(?<" + parameterName + ">.*)";
            }, RegexOptions.None);
        // capture the whole URI
        uriTemplate = '^' + uriTemplate + '$';
        var options = RegexOptions.CultureInvariant;
        if (compiled)
            options |= RegexOptions.Compiled;
        return (RegexFactory.Create(uriTemplate, options), result);
    }

    /// <summary>
    /// Parses the web request URI to get parameter values.
    /// </summary>
    /// <param name="verb">HTTP request method name.</param>
    /// <param name="path">Web request URI path, e.g. "/WcfRestService1/Service1.svc/Key/KeyValue".</param>
    /// <param name="query">Web request query (without question mark), e.g. search=value".</param>
    /// <returns>
    /// Parsed parameter value
    /// </returns>
    /// <exception cref="System.FormatException">If the request could be parsed.</exception>
    public IDictionary<string, RestArgument> WebMatchesEx(string verb, string path, string query)
    {
        // Verb comparison is ordinal and case-sensitive.
        if (verb != Verb)
            return null;
        var uriTemplate = GetUriTemplate();
        var match = uriTemplate.Match(path);
        if (!match.Success)
            return null;
        var result = new Dictionary<string, RestArgument>(RestStringComparer.Default);
        foreach (var parameter in GetPathParameters())
            result[parameter.Name] = new RestArgument(match.Groups[parameter.Name].Value, parameter.FollowsSlash);
        // Query parameters are matched only when the template declares a query; otherwise the
        // request query is ignored.
        if (!query.IsNullOrEmpty() && Query != null)
        {
            var parameters = query.Split('&');
            var uriTemplateParameters = Query.Split('&');
            foreach (var parameter in parameters)
            {
                var templateParameterTuple = uriTemplateParameters.Select(a => UnescapeBrace(a, parameter)).FirstOrDefault(a => a.name != null);
                if (templateParameterTuple.name != null)
                    result[templateParameterTuple.name] = new RestArgument(templateParameterTuple.value);
            }
        }
        return result;
    }
}
