using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Backup.Core.Report.Model;

/// <summary>
/// A report model that belongs to one account (reports keep the models of their accounts).
/// </summary>
public interface IAccountModel
{
    AccountName AccountName { get; }
}
