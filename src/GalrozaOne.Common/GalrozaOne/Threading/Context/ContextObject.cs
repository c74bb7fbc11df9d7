namespace GalrozaOne.Threading.Context;

/// <summary>
/// Context object class.
/// Provides access to a context object.
/// Note: Although this class is designed to work in context, it can also work in global ambient if
/// this class is defined as RuntimeContext.
/// </summary>
public partial class ContextObject
{
    private readonly Func<IContextBag> bagFactory;
    private readonly object syncRoot;
    private readonly string key;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContextObject"/> class, keeping its value in the bag the factory gives.
    /// </summary>
    /// <param name="bagFactory">The factory of the current context bag.</param>
    public ContextObject(Func<IContextBag> bagFactory)
    {
        this.bagFactory = bagFactory;
        syncRoot = new object();
        key = nameof(ContextObject) + "." + Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Gets the context bag.
    /// </summary>
    /// <value>
    /// The context bag.
    /// </value>
    protected IContextBag ContextBag => bagFactory();

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public object Value
    {
        // The bag is fetched from the factory on every access, so the value follows whichever
        // context is current.
        get => this[ContextBag];
        set => this[ContextBag] = value;
    }

    /// <summary>
    /// Gets or sets the <see cref="System.Object" /> with the specified context bag.
    /// </summary>
    /// <value>
    /// The <see cref="System.Object" />.
    /// </value>
    /// <param name="contextBag">The context bag.</param>
    /// <returns></returns>
    public object this[IContextBag contextBag]
    {
        get
        {
            // A null bag gives null and setting it is ignored, so no value is created or kept
            // without a context.
            if (contextBag == null)
                return null;
            lock (syncRoot)
            {
                // A missing key is filled with CreateDefault under the lock, so concurrent readers
                // of one bag all get the same stored instance.
                if (!contextBag.HasValue(key))
                {
                    var value = CreateDefault();
                    // Goes through the setter, which takes syncRoot again; Monitor locks are
                    // reentrant.
                    this[contextBag] = value;
                    return value;
                }

                // A key that exists but holds null returns null; CreateDefault is not called
                // again.
                return contextBag[key];
            }
        }

        set
        {
            if (contextBag == null)
                return;
            lock (syncRoot)
                contextBag[key] = value;
        }
    }

    /// <summary>
    /// Creates default value.
    /// </summary>
    /// <returns></returns>
    protected virtual object CreateDefault() => null;
}

/// <summary>
/// Typed context object
/// </summary>
/// <typeparam name="TObject">The type of the object.</typeparam>
public partial class ContextObject<TObject> : ContextObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContextObject{TObject}"/> class.
    /// </summary>
    /// <param name="bagFactory">The factory of the current context bag.</param>
    public ContextObject(Func<IContextBag> bagFactory) : base(bagFactory)
    {
    }

    /// <summary>
    /// Gets or sets the object.
    /// </summary>
    /// <value>
    /// The object.
    /// </value>
    public new TObject Value
    {
        get => this[ContextBag];
        set => this[ContextBag] = value;
    }

    /// <summary>
    /// Gets or sets the <see cref="TObject" /> with the specified context bag.
    /// </summary>
    /// <value>
    /// The <see cref="TObject" />.
    /// </value>
    /// <param name="contextBag">The context bag.</param>
    public new TObject this[IContextBag contextBag]
    {
        // A missing value comes back as null from the base CreateDefault, which casts to default
        // for reference types and throws for value types.
        get => (TObject)base[contextBag];
        set => base[contextBag] = value;
    }
}
