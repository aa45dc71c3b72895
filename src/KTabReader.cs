using System.IO;
using System.Text;

/// <summary>
/// Opens tab-separated tables from files or text.
/// </summary>
public static class KTabReader
{
    /// <summary>
    /// The table in the file, null when it does not exist; a relative path is located first.
    /// </summary>
    public static KTabObject Open(string path, Encoding encoding, bool isFullPath)
    {
        if (!isFullPath)
            path = GFileUtil.LocateFile(path);
        if (!File.Exists(path))
            return null;
        return new KTabObject(File.ReadAllText(path, encoding ?? Encoding.UTF8));
    }

    public static KTabObject OpenString(string text, Encoding encoding)
    {
        if (text == null)
            return null;
        return new KTabObject(text);
    }
}
