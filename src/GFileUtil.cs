using System.IO;

/// <summary>
/// Paths of the game's folder: files are located relative to Root.
/// </summary>
public static class GFileUtil
{
    static string m_root;

    /// <summary>
    /// The game's folder; the host and the tests set it, otherwise Application.dataPath.
    /// </summary>
    public static string Root
    {
        get { return m_root ?? UnityEngine.Application.dataPath; }
        set { m_root = value; }
    }

    public static string LocateFile(string path)
    {
        return Root.Replace("\\", "/").TrimEnd('/') + "/" + path.Replace("\\", "/").TrimStart('/');
    }

    /// <summary>
    /// The text of a file, "" when it does not exist; a relative path is located first.
    /// </summary>
    public static string ReadTXT(string path, bool isFullPath = true)
    {
        if (!isFullPath)
            path = LocateFile(path);
        if (!File.Exists(path))
            return string.Empty;
        return File.ReadAllText(path);
    }
}
