using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GalrozaOne.Http;
using GalrozaOne.CommandLine;
using GalrozaOne.IO.FS9;
using GalrozaOne.Net.Http.Rest.Attributes;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Http.Rest;

/// <summary>
/// The HTTP server that processed REST links
/// </summary>
/// <remarks>
/// This is intentionally not abstract; the implementation does not
/// create any HTTP server, and it has no penalty for that.
/// </remarks>
public class RestServer : IEnumerable
{
    /// <summary>
    /// The serializer
    /// </summary>
    private readonly MimeSerializer serializer;

    /// <summary>
    /// The objects that were added to server, actual root web instances
    /// </summary>
    private readonly IList<object> objects = new List<object>();

    /// <summary>
    /// The methods
    /// </summary>
    /// <remarks>We group all overloads, cascading</remarks>
    private readonly IList<IList<RestMethod>> methods = new List<IList<RestMethod>>();

    /// <summary>
    /// Initializes a new instance of the <see cref="RestServer"/> class.
    /// </summary>
    public RestServer()
    {
        // The JSON serializer is registered on the shared default instance, so every user of
        // MimeSerializer.Default sees the same registration.
        serializer = MimeSerializer.Default;
        serializer.Register(Serialization.Serializer.CreateGalrozaOneJsonDataContractSerializer(JsonFormatterOptions.NoSpace,
            DataContractSerializationMapperOptions.AllowNoDataContractObjects | DataContractSerializationMapperOptions.MapProperties
            | DataContractSerializationMapperOptions.MapFields | DataContractSerializationMapperOptions.AllowMixJsonXmlCase
            | DataContractSerializationMapperOptions.BytesAsBase64String));
    }

    /// <summary>
    /// A default mapper for parameters
    /// </summary>
    private static readonly SerializationMapper ClassParameterMapper = new DataContractSerializationMapper(DataContractSerializationMapperOptions.Default);

    /// <summary>
    /// Adds the specified object.
    /// </summary>
    /// <param name="instance">The object.</param>
    public void Add(object instance)
    {
        objects.Add(instance);

        // The tree is rebuilt from scratch on each Add: existing groups are reinserted first, then
        // the new instance's groups, so the final order depends on every registered object and not
        // only on the new one.
        MethodGroup builder = new MethodGroup(null);
        // get all methods
        IEnumerable<RestMethod> restMethods = GetMethods(instance);
        foreach (IList<RestMethod> previousRestMethod in methods)
        {
            builder = builder.InsertGroup(previousRestMethod);
        }
        // now group by verb and path
        foreach (IGrouping<(string Verb, string Path), RestMethod> newRestMethod in restMethods.GroupBy(a => (a.Verb, a.Path)))
        {
            builder = builder.InsertGroup(newRestMethod.ToArray());
        }
        // The ordered groups replace the whole list, so methods from earlier instances keep their
        // place in the cascade only as far as the rebuilt tree allows.
        methods.SetRange(builder.GetOrderedGroups());
    }

    /// <summary>
    /// Processes the specified request.
    /// </summary>
    /// <param name="call">The call.</param>
    /// <param name="acceptMimeType">Type of the accept MIME.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">404</exception>
    public Stream Process(RestCall call, IAcceptMimeType acceptMimeType, out string? resultType)
    {
        // An override method from the call takes precedence over the actual request verb.
        return Process(call.OverrideMethod ?? call.RequestMethod, call.Path, call.Query,
            call.PostData, call.PostDataType, acceptMimeType, out resultType);
    }

    /// <summary>
    /// Processes the specified request.
    /// </summary>
    /// <param name="verb">The verb.</param>
    /// <param name="path">The path.</param>
    /// <param name="query">The query.</param>
    /// <param name="postData">The post data.</param>
    /// <param name="postDataType">Type of the post data.</param>
    /// <param name="acceptMimeType">Type of the accept MIME.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <returns></returns>
    public Stream Process(string verb, string path, string query, byte[]? postData, string? postDataType, IAcceptMimeType acceptMimeType, out string? resultType)
    {
        Dictionary<string, RestArgument> literalParameters = new Dictionary<string, RestArgument>();
        // find the method
        RestMethod? method = FindMethod(verb, path, query, literalParameters);
        // E0040 is thrown when neither the verb nor its HEAD or QUERY fallback finds a route.
        if (method == null)
            throw new InvalidOperationException("E0040");
        return InvokeMethod(method, path, postData, postDataType, literalParameters, acceptMimeType, out resultType, out _);
    }

    /// <summary>
    /// Invokes the specified method.
    /// </summary>
    /// <param name="method">The method.</param>
    /// <param name="path">The path.</param>
    /// <param name="postData">The post data.</param>
    /// <param name="postDataType">Type of the parameters.</param>
    /// <param name="literalParameters">The literal parameters.</param>
    /// <param name="acceptMimeType">Type of the accept MIME.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <param name="outParameters">The out parameters.</param>
    /// <returns></returns>
    internal Stream? InvokeMethod(RestMethod method, string path, byte[]? postData, string? postDataType, Dictionary<string, RestArgument> literalParameters, IAcceptMimeType acceptMimeType, out string? resultType, out IDictionary<string, object?> outParameters)
    {
        // get all the parameters
        Dictionary<string, int> outputParametersIndex = new Dictionary<string, int>();
        object?[] parameters = GetParameters(method, path, postData, postDataType, literalParameters, outputParametersIndex);

        // actually process the method
        object? result = method.Method.Invoke(method.Instance, parameters);

        // Out values are read back from the argument array after Invoke, because reflection writes
        // by-ref results into that array.
        outParameters = new Dictionary<string, object?>();
        foreach (var outputParameterIndex in outputParametersIndex)
        {
            outParameters[outputParameterIndex.Key] = parameters[outputParameterIndex.Value];
        }

        if (method.ExpiresAfter is { } expiresAfter)
        {
            // The cache lifetime is sent as whole seconds; for example 90.7 seconds gives
            // "max-age=90".
            outParameters["http:Cache-Control"] = $"max-age={(long)expiresAfter.TotalSeconds}";
        }

        Type resultBodyType = RestType.GetLoadType(method.Method.ReturnType);

        // For a task, the Result property blocks until the task is done; a plain Task has no body
        // and yields null.
        object? resultBody = GetTask(result, method.Method.ReturnType);
        if (resultBodyType == typeof(void))
        {
            resultType = null;
            return null;
        }

        if (typeof(Stream).IsAssignableFrom(resultBodyType))
        {
            // A stream result may carry its own MIME type; otherwise it is sent as octet-stream.
            resultType = (resultBody as IMimeType)?.MimeType ?? "application/octet-stream";
            return (Stream?)resultBody;
        }

        if (RestMethod.IsRaw(resultBodyType))
        {
            resultType = "application/octet-stream";
            return ProcessRaw(outParameters, resultBody);
        }

        return ProcessSerializing(resultBody, resultBodyType, acceptMimeType, out resultType);
    }

    /// <summary>
    /// Gets the task.
    /// </summary>
    /// <param name="result">The result.</param>
    /// <param name="type">The type.</param>
    /// <returns></returns>
    private static object? GetTask(object? result, Type type)
    {
        if (result == null)
            return null;
        if (RestType.IsTask(type, out var bodyType))
        {
            if (bodyType == typeof(void))
                return null;
            return type.GetProperty("Result").GetValue(result);
        }
        return result;
    }

    /// <summary>
    /// Processes using a serializer.
    /// </summary>
    /// <param name="body">The result body.</param>
    /// <param name="resultBodyType">The result body type.</param>
    /// <param name="acceptMimeType">The accepted MIME type.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <returns></returns>
    private Stream ProcessSerializing(object? body, Type resultBodyType, IAcceptMimeType acceptMimeType, out string? resultType)
    {
        Stream? results = null;
        // Literal results are sent as UTF-8 text only when the client accepts text/plain;
        // otherwise they go through the serializer with content negotiation.
        if (resultBodyType.IsLiteralizable() && acceptMimeType.Accepts("text/plain"))
        {
            var str = LiteralParameter.ToString(body, null, RestMethod.HttpConverter);
            var bytes = Encoding.UTF8.GetBytes(str);
            resultType = "text/plain";
            return new MemoryStream(bytes);
        }

        using var ms = new MemoryStream();
        resultType = serializer.Serialize(ms, body, resultBodyType, acceptMimeType).MediaType;
        // The bytes are copied into a new stream because the one that was written to is disposed
        // when this method returns.
        var buffer = new MemoryStream(ms.ToArray());
        results = buffer;
        return results;
    }

    /// <summary>
    /// Processes the raw result.
    /// </summary>
    /// <param name="outParameters">The out parameters.</param>
    /// <param name="result">The result.</param>
    /// <returns></returns>
    private static Stream? ProcessRaw(IDictionary<string, object?> outParameters, object? result)
    {
        if (result == null)
            return null;
        // deal with bytes
        byte[]? buffer = result as byte[];
        if (buffer != null)
            return new MemoryStream(buffer);
        // deal with classes or structs
        foreach (KeyValuePair<string, SerializationMapping> rawMapping in ClassParameterMapper.GetClassMapping(result.GetType()))
        {
            object? rawValue = rawMapping.Value.GetValue(result);
            // In a raw result, the member mapped with an empty name is the body; every other
            // member becomes an out header in string form.
            if (rawMapping.Key == "")
                buffer = (byte[]?)rawValue;
            else
                outParameters[rawMapping.Key] = LiteralParameter.ToString(rawValue, null, RestMethod.HttpConverter);
        }
        // A raw object with no byte member, or a null one, gives an empty response; its headers
        // are still kept.
        if (buffer == null)
            return null;
        return new MemoryStream(buffer);
    }

    /// <summary>
    /// Holds a resolved argument value
    /// </summary>
    private class ArgumentValue
    {
        /// <summary>
        /// The value
        /// </summary>
        private readonly object? value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentValue"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        internal ArgumentValue(object? value)
        {
            this.value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns></returns>
        internal object? GetValue() => value;
    }

    /// <summary>
    /// Gets the parameters of a matched method.
    /// </summary>
    /// <param name="method">The method.</param>
    /// <param name="path">The path.</param>
    /// <param name="postData">The post data.</param>
    /// <param name="postDataType">Type of the post data.</param>
    /// <param name="literalParameters">The literal parameters.</param>
    /// <param name="outputParametersIndex">Index of the output parameters.</param>
    /// <returns></returns>
    public object?[] GetParameters(RestMethod method, string path, byte[]? postData, string? postDataType, IDictionary<string, RestArgument> literalParameters, IDictionary<string, int> outputParametersIndex)
    {
        string? parameterName;
        ParameterInfo[] parameterInfos = method.Method.GetParameters();
        var parameters = new List<object?>();
        for (int pi = 0; pi < parameterInfos.Length; pi++)
        {
            var parameterInfo = parameterInfos[pi];
            parameterName = RestMethod.GetParameterName(parameterInfo);
            if (parameterName == null)
            {
                // A parameter without a REST name binds to the "_" literal when the route produced
                // one; otherwise it stays nameless and is read from the body.
                if (literalParameters.ContainsKey("_"))
                    parameterName = "_";
            }
            ArgumentValue? parameterGetter;
            RestMethodParameterType? parameterType = method.GetParameterType(parameterName);
            // A nameless parameter and a declared body parameter both come from the post data,
            // before any path or query lookup.
            if (parameterName == null || parameterType == RestMethodParameterType.Body)
                parameterGetter = GetBodyParameterSource(postData, postDataType, parameterInfo);
            else if (parameterName == "/")
                parameterGetter = GetSpecialPathParameterSource(method, path);
            else if (parameterType == RestMethodParameterType.PathPart)
                parameterGetter = GetPathPartParameterSource(literalParameters, parameterInfo, parameterName);
            else
                parameterGetter = GetNormalParameterSource(literalParameters, parameterInfo, parameterName);
            // An out parameter without a name cannot be returned as a header, so it is bound like
            // an ordinary parameter.
            bool isOutParameter = RestParameter.IsOutParameter(parameterInfo) && parameterName != null;
            if (parameterGetter != null)
            {
                parameters.Add(parameterGetter.GetValue());
                if (isOutParameter)
                    outputParametersIndex[parameterName!] = pi;
            }
            else if (isOutParameter)
            {
                // An out parameter with no incoming value still gets a slot, so its index points
                // at the value the method assigns.
                parameters.Add(null);
                outputParametersIndex[parameterName!] = pi;
            }
            else
            {
                var defaultVal = parameterInfo.GetDefaultValue();
                // DBNull here means the parameter has no default value. A missing body then
                // becomes null, while any other missing argument makes the call fail with E1057.
                if (defaultVal == DBNull.Value)
                {
                    if (parameterType == RestMethodParameterType.Body)
                        parameters.Add(null);
                    else
                        throw new ArgumentException("E1057");
                }
                else
                    parameters.Add(defaultVal);
            }
        }

        return parameters.ToArray();
    }

    /// <summary>
    /// Gets the normal parameter source.
    /// </summary>
    /// <param name="literalParameters">The literal parameters.</param>
    /// <param name="parameterInfo">The parameter info.</param>
    /// <param name="parameterName">Name of the parameter.</param>
    /// <returns></returns>
    private static ArgumentValue? GetNormalParameterSource(IDictionary<string, RestArgument> literalParameters, ParameterInfo parameterInfo, string parameterName)
    {
        if (literalParameters.TryGetValue(parameterName, out RestArgument literalValue))
        {
            // The literal text "null" becomes a null value, so a client can send null through the
            // path or the query.
            literalValue = AdjustArgument(literalValue);
            return GetParameterGetterForLiteralArgument(literalValue, parameterInfo);
        }

        return null;
    }

    /// <summary>
    /// Gets the parameter value for literal argument.
    /// </summary>
    /// <param name="literalValue">The literal value.</param>
    /// <param name="parameterInfo">The parameter info.</param>
    /// <returns></returns>
    private static ArgumentValue GetParameterGetterForLiteralArgument(RestArgument literalValue, ParameterInfo parameterInfo)
    {
        // prepare the type
        var parameterType = parameterInfo.ParameterType.GetDirectOrNullable();
        // enum is a special case
        if (parameterType.IsEnum)
            return new ArgumentValue(EnumUtility.Parse(parameterType, literalValue.LiteralValue,
                EnumMapping.IgnoreCase | EnumMapping.DataContract));
        return new ArgumentValue(LiteralParameter.FromString(literalValue.LiteralValue, parameterInfo.ParameterType, RestMethod.HttpConverter));
    }

    /// <summary>
    /// Gets the path part parameter source.
    /// </summary>
    /// <param name="literalParameters">The literal parameters.</param>
    /// <param name="parameterInfo">The parameter info.</param>
    /// <param name="parameterName">Name of the parameter.</param>
    /// <returns></returns>
    private static ArgumentValue? GetPathPartParameterSource(IDictionary<string, RestArgument> literalParameters, ParameterInfo parameterInfo, string parameterName)
    {
        if (literalParameters.TryGetValue(parameterName, out RestArgument pathParameters))
        {
            pathParameters = AdjustArgument(pathParameters);
            // A string array takes the path as separate segments; an EntryPath also keeps whether
            // the path is absolute.
            if (parameterInfo.ParameterType == typeof(string[]))
                return new ArgumentValue(LiteralParameter.ToPath(pathParameters.LiteralValue));
            if (parameterInfo.ParameterType == typeof(EntryPath))
                return new ArgumentValue(ToEntryPath(pathParameters, parameterInfo));
            return GetParameterGetterForLiteralArgument(pathParameters, parameterInfo);
        }
        return null;
    }

    /// <summary>
    /// Converts <see cref="RestArgument"/> to <see cref="EntryPath"/>.
    /// </summary>
    /// <param name="pathParameters">The path parameters.</param>
    /// <param name="parameterInfo">The parameter information.</param>
    /// <returns></returns>
    private static EntryPath ToEntryPath(RestArgument pathParameters, ParameterInfo parameterInfo)
    {
        var steps = LiteralParameter.ToPath(pathParameters.LiteralValue) ??
                         Array.Empty<string>();
        // An attribute on the parameter overrides whether the path is absolute; without one, a
        // value that follows a slash in the route is absolute.
        bool isAbsolute = EntryPathParameterAttribute.IsAbsolute(parameterInfo) ?? pathParameters.FollowsSlash;
        if (!pathParameters.FollowsSlash)
        {
            // A value that does not follow a slash but starts with an empty segment began with a
            // separator; that segment is dropped and the path becomes absolute.
            if (steps.Length > 0 && steps[0] == "")
            {
                steps = steps.Skip(1).ToArray();
                isAbsolute = true;
            }
        }
        if (isAbsolute)
            return EntryPath.Absolute(steps);
        return EntryPath.Relative(steps);
    }

    /// <summary>
    /// Adjust null as string
    /// </summary>
    /// <param name="pathParameters"></param>
    /// <returns></returns>
    private static RestArgument AdjustArgument(RestArgument pathParameters) =>
        pathParameters.LiteralValue == "null" ? new RestArgument(null, pathParameters.FollowsSlash) : pathParameters;

    /// <summary>
    /// Gets the special path parameter source.
    /// </summary>
    /// <param name="method">The method.</param>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    private static ArgumentValue GetSpecialPathParameterSource(RestMethod method, string path)
    {
        // The "/" parameter receives the rest of the path after the route and its separator; a
        // path that ends exactly at the route gives null.
        if (method.PathAndQuery.Length == path.Length)
            return new ArgumentValue(null);
        return new ArgumentValue(LiteralParameter.ToPath(path[(method.PathAndQuery.Length + 1)..]));
    }

    /// <summary>
    /// Gets the body parameter source.
    /// </summary>
    /// <param name="postData">The post data.</param>
    /// <param name="postDataType">Type of the post data.</param>
    /// <param name="parameterInfo">The parameter info.</param>
    /// <returns></returns>
    private ArgumentValue? GetBodyParameterSource(byte[]? postData, string? postDataType, ParameterInfo parameterInfo)
    {
        // if no data return null, whatever the declared type
        if (postData == null)
            return null;
        // if MIME type is not specified, and there is no data, return null
        if (postDataType.IsNullOrEmpty() && postData.Length == 0)
            return null;
        // Octet-stream data binds directly to a byte array or to a Stream; any other target type
        // falls through to the rules below.
        if (postDataType == "application/octet-stream")
        {
            if (parameterInfo.ParameterType == typeof(byte[]))
                return new ArgumentValue(postData);
            if (parameterInfo.ParameterType == typeof(Stream))
                return new ArgumentValue(new MemoryStream(postData));
        }
        // A byte array parameter always receives the raw post data, whatever the declared MIME
        // type.
        if (parameterInfo.ParameterType == typeof(byte[]))
            return new ArgumentValue(postData);
        // Text/plain data is decoded as UTF-8 and parsed as a literal only when the parameter type
        // can be parsed from text; otherwise the serializer handles it.
        if (postDataType == "text/plain" && parameterInfo.ParameterType.IsLiteralizable())
            return new ArgumentValue(LiteralParameter.FromString(Encoding.UTF8.GetString(postData), parameterInfo.ParameterType, RestMethod.HttpConverter));
        using var stream = new MemoryStream(postData);
        return new ArgumentValue(serializer.Deserialize(stream, parameterInfo.ParameterType, postDataType));
    }

    /// <summary>
    /// Finds the method.
    /// </summary>
    /// <param name="verb">The verb.</param>
    /// <param name="path">The path.</param>
    /// <param name="query">The query.</param>
    /// <param name="matchedParameters">The matched parameters.</param>
    /// <returns></returns>
    public RestMethod? FindMethod(string verb, string path, string query, IDictionary<string, RestArgument> matchedParameters)
    {
        // A HEAD request falls back to the GET route and a POST request falls back to the QUERY
        // route, but only when no method is registered directly for that verb.
        return FindMethodWithMutableCascade(verb, path, query, matchedParameters) ??
               // special case of HEAD
               FindHeadMethod(verb, path, query, matchedParameters) ??
               // special case of QUERY
               FindQueryMethod(verb, path, query, matchedParameters);
    }

    /// <summary>
    /// Finds a GET method for a HEAD request.
    /// </summary>
    /// <param name="verb">The verb.</param>
    /// <param name="path">The path.</param>
    /// <param name="query">The query.</param>
    /// <param name="matchedParameters">The matched parameters.</param>
    /// <returns></returns>
    private RestMethod? FindHeadMethod(string verb, string path, string? query, IDictionary<string, RestArgument> matchedParameters)
    {
        if (!verb.NoCaseEquals("HEAD"))
            return null;
        return FindMethodWithMutableCascade("GET", path, query, matchedParameters);
    }

    /// <summary>
    /// Finds a QUERY method for a POST request.
    /// </summary>
    /// <param name="verb">The verb.</param>
    /// <param name="path">The path.</param>
    /// <param name="query">The query.</param>
    /// <param name="matchedParameters">The matched parameters.</param>
    /// <returns></returns>
    private RestMethod? FindQueryMethod(string verb, string path, string? query, IDictionary<string, RestArgument> matchedParameters)
    {
        // Unlike the HEAD check, this comparison is case sensitive, so a lowercase "post" gets no
        // QUERY fallback.
        if (verb != "POST")
            return null;
        return FindMethodWithMutableCascade("QUERY", path, query, matchedParameters);
    }

    /// <summary>
    /// Finds the method: takes the first cascade whose root matches, then the method of this cascade
    /// with the most matched parameters, overriding "matchedParameters"
    /// </summary>
    /// <param name="verb">The verb.</param>
    /// <param name="path">The path.</param>
    /// <param name="query">The query.</param>
    /// <param name="matchedParameters">The matched parameters.</param>
    /// <returns></returns>
    private RestMethod? FindMethodWithMutableCascade(string verb, string path, string? query,
        IDictionary<string, RestArgument> matchedParameters)
    {
        // find first cascade starting at verb
        var cascade = methods.Select(methodCascade => (Methods: methodCascade, Parameters: methodCascade[0].WebMatches(verb, path, query)))
            .Where(match => match.Parameters != null)
            .Select(match => match.Methods)
            .FirstOrDefault();
        if (cascade == null)
            return null;

        // Inside the chosen cascade the method matching the most parameters wins; with a tie, the
        // first one in cascade order is kept. Methods of later cascades are never tried once a
        // root has matched, even if none of this cascade's methods matches.
        var bestMatch = cascade.Select(method => (Method: method, Parameters: method.WebMatches(verb, path, query)))
            .Where(match => match.Parameters != null)
            .OrderByDescending(match => match.Parameters!.Count)
            .FirstOrDefault();
        if (bestMatch.Method == null)
            return null;

        // The matched parameters are written only when a method is found, so a failed lookup
        // leaves the caller's dictionary as it was for the HEAD and QUERY fallbacks.
        matchedParameters.SetRange(bestMatch.Parameters!);
        return bestMatch.Method;
    }

    /// <summary>
    /// Finds the method.
    /// </summary>
    /// <param name="methodInfo">The method info.</param>
    /// <returns></returns>
    protected RestMethod? FindMethod(MethodInfo methodInfo) => methods.SelectMany(methodCascade => methodCascade).SingleOrDefault(a => a.Method == methodInfo);

    /// <summary>
    /// Gets all methods.
    /// </summary>
    /// <param name="instance">The instance.</param>
    /// <returns></returns>
    private static IEnumerable<RestMethod> GetMethods(object instance)
    {
        // Public instance methods are taken from every type in the hierarchy and from its
        // interfaces, one declaring type at a time, so each declaration yields its own RestMethod.
        return instance.GetType().GetBaseTypes(BaseType.HierarchyAndInterfaces).SelectMany(type => GetMethods(instance, type));
    }

    /// <summary>
    /// Gets the specified methods and other properties with respect to an instance and a type.
    /// </summary>
    /// <param name="instance">The instance.</param>
    /// <param name="type">The type.</param>
    /// <returns></returns>
    private static IEnumerable<RestMethod> GetMethods(object? instance, Type type)
    {
        foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            RestMethod? restMethod = RestMethod.FromMethod(instance, method);
            if (restMethod != null)
                yield return restMethod;
        }
    }

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator()
    {
        // Enumeration lists the added service objects, which lets the server be filled with
        // collection initializer syntax.
        return objects.GetEnumerator();
    }

    /// <summary>
    /// A group of methods sharing a route, with the groups whose routes it covers as children
    /// </summary>
    private sealed class MethodGroup
    {
        /// <summary>
        /// The methods of this group (null for the root)
        /// </summary>
        private readonly IList<RestMethod>? methods;

        /// <summary>
        /// The child groups
        /// </summary>
        private readonly IList<MethodGroup> children = new List<MethodGroup>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodGroup"/> class.
        /// </summary>
        /// <param name="methods">The methods.</param>
        public MethodGroup(IList<RestMethod>? methods)
        {
            this.methods = methods;
        }

        /// <summary>
        /// Gets the methods.
        /// </summary>
        /// <returns></returns>
        public IList<RestMethod>? GetMethods() => methods;

        /// <summary>
        /// Gets the child groups.
        /// </summary>
        /// <returns></returns>
        public IList<MethodGroup> GetChildren() => children;

        /// <summary>
        /// Inserts a group of methods and returns the group that takes the place of this one.
        /// </summary>
        /// <param name="newMethods">The new methods.</param>
        /// <returns></returns>
        public MethodGroup InsertGroup(IList<RestMethod> newMethods)
        {
            // Only the first method of each group stands for its route, since every method of a
            // group was grouped by the same verb and path.
            int? index = EnumerableExtensions.IndexOf(GetChildren(), child => RouteMatches(child.GetMethods()![0], newMethods[0]));
            if (index.HasValue)
            {
                // The child is replaced with whatever InsertGroup returns, because a new group
                // that covers the child becomes the node in the child's place.
                GetChildren()[index.Value] = GetChildren()[index.Value].InsertGroup(newMethods);
                return this;
            }
            var group = new MethodGroup(newMethods);
            // When the new route matches this group's route, the new group covers this one and
            // takes its place in the caller's list, with this group as its child.
            if (GetMethods() != null && RouteMatches(GetMethods()![0], newMethods[0]))
            {
                group.GetChildren().Add(this);
                return group;
            }
            GetChildren().Add(group);
            return this;
        }

        /// <summary>
        /// Tells whether the route of the first method matches the route of the other one.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="other">The other method.</param>
        /// <returns></returns>
        private static bool RouteMatches(RestMethod method, RestMethod other) => method.WebMatches(other.Verb, other.Path, null) != null;

        /// <summary>
        /// Gets all groups, ordered by depth.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IList<RestMethod>> GetOrderedGroups()
        {
            // Groups are returned shallowest first, and the lookup takes the first group whose
            // first method matches, so a route that covers other routes is tried before the routes
            // it covers; children inserted at the same depth keep their insertion order.
            return GetOrderedGroups(0).OrderBy(group => group.Depth).Select(group => group.Methods);
        }

        /// <summary>
        /// Gets the groups below this one with their depth.
        /// </summary>
        /// <param name="depth">The depth.</param>
        /// <returns></returns>
        private IEnumerable<(IList<RestMethod> Methods, int Depth)> GetOrderedGroups(int depth)
        {
            return GetChildren().Select(child => (child.GetMethods()!, depth))
                .Concat(GetChildren().SelectMany(child => child.GetOrderedGroups(depth + 1)));
        }
    }
}
