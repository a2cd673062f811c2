/*
 * Describes one relation part: its target, relationship id, text fields, nullable id, content type
 * and an optional picture. It also renumbers its own relationship ids.
 */
namespace GrapeCity.Documents.Excel.Drawing;

internal class RelationPart
{
    private string _title;
    private string _target;
    private string _relId;
    private string _altText;
    private int? _id;
    private string _uri;
    private string _contentType;
    private ShapeData _picture;

    public string Title
    {
        get => _title;
        set => _title = value;
    }

    public string Target
    {
        get => _target;
        set => _target = value;
    }

    public string RelId
    {
        get => _relId;
        set => _relId = value;
    }

    public string AltText
    {
        get => _altText;
        set => _altText = value;
    }

    public int? Id
    {
        get => _id;
        set => _id = value;
    }

    public string Uri
    {
        get => _uri;
        set => _uri = value;
    }

    public string ContentType
    {
        get => _contentType;
        set => _contentType = value;
    }

    public ShapeData Picture
    {
        get => _picture;
        set => _picture = value;
    }

    /// <summary>
    /// Only a RelId that is already set is renumbered, and a picture counts only when it has bytes.
    /// For example, next 7 with both gives RelId rId7 and picture Path rId8, and returns 9; with
    /// neither, 7 is returned unchanged.
    /// </summary>
    public int AssignRelIds(int next)
    {
        if (RelId != null)
        {
            RelId = "rId" + next.ToString();
            next++;
        }
        ShapeData picture = Picture;
        if (picture?.Bytes != null)
        {
            picture.Path = "rId" + next.ToString();
            next++;
        }
        return next;
    }
}
