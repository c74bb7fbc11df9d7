namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// An instance created by <see cref="AbstractFactoryExtensions.Create{TInstance}"/>, then initialized.
    /// </summary>
    public interface IInstance0
    {
        /// <summary>Initializes the instance.</summary>
        void Initialize();
    }

    /// <summary>
    /// An instance created by the factory, then initialized with one argument.
    /// </summary>
    public interface IInstance1<in TArg1>
    {
        /// <summary>Initializes the instance.</summary>
        void Initialize(TArg1 arg1);
    }

    /// <summary>
    /// An instance created by the factory, then initialized with two arguments.
    /// </summary>
    public interface IInstance2<in TArg1, in TArg2>
    {
        /// <summary>Initializes the instance.</summary>
        void Initialize(TArg1 arg1, TArg2 arg2);
    }

    /// <summary>
    /// An instance created by the factory, then initialized with three arguments.
    /// </summary>
    public interface IInstance3<in TArg1, in TArg2, in TArg3>
    {
        /// <summary>Initializes the instance.</summary>
        void Initialize(TArg1 arg1, TArg2 arg2, TArg3 arg3);
    }

    /// <summary>
    /// An instance created by the factory, then initialized with four arguments.
    /// </summary>
    public interface IInstance4<in TArg1, in TArg2, in TArg3, in TArg4>
    {
        /// <summary>Initializes the instance.</summary>
        void Initialize(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4);
    }

    /// <summary>
    /// An instance created by the factory, then initialized with five arguments.
    /// </summary>
    public interface IInstance5<in TArg1, in TArg2, in TArg3, in TArg4, in TArg5>
    {
        /// <summary>Initializes the instance.</summary>
        void Initialize(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, TArg5 arg5);
    }
}
