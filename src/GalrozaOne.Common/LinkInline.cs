/// <summary>
/// Link or image inline element
/// </summary>
internal sealed class LinkInline : Markdig.Syntax.Inlines.Inline
{
    /// <summary>
    /// Label, URL and image flag are stored and returned as given, with no checks, so each stays
    /// null or false until its setter runs.
    /// </summary>
    private string _label;
    private string _url;
    private bool _isImage;

    public string GetLabel() => _label;

    public void SetLabel(string label)
    {
        _label = label;
    }

    public string GetUrl() => _url;

    public void SetUrl(string url)
    {
        _url = url;
    }

    public bool GetIsImage() => _isImage;

    public void SetIsImage(bool isImage)
    {
        _isImage = isImage;
    }
}
