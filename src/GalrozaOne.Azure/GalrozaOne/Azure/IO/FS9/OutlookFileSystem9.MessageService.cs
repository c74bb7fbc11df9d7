namespace GalrozaOne.Azure.IO.FS9;

public partial class OutlookFileSystem9
{
}
