using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;

namespace GalrozaOne.IO.FS9;

/// <summary>
///  File system where serialization context is set externally
/// </summary>
public interface ISerializationContextFileSystem9
{
    /// <summary>
    ///  Sets serialization context 
    /// </summary>
    void SetSerializationContext(
        IDictionary<string, object?>? serializationContext, 
        TransactionSource? transactionSource = default, 
        IdentitySource? identitySource = default);
}
