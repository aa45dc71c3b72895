using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ObnoVo;

/// <summary>
/// Loads the defs and tables of a folder under the game's folder, with the texts of the current
/// language laid over them (Language/{lang}/...; "cn" is the base text). No mods are installed, so
/// only the base files are read and every file has flag 0.
/// </summary>
public class ModsMgr
{
    private static ModsMgr s_Instance;

    public static ModsMgr Instance
    {
        get
        {
            if (s_Instance == null)
                s_Instance = new ModsMgr();
            return s_Instance;
        }
    }

    private static bool IsBaseLanguage
    {
        get { return TFMgr.Instance.Language == Language.cn.ToString(); }
    }

    private static string LanguagePath(string path)
    {
        return string.Format("Language/{0}/{1}", TFMgr.Instance.Language, path.TrimStart('/'));
    }

    private static string[] GetFiles(string folder, string pattern)
    {
        string dir = GFileUtil.LocateFile(folder);
        if (!Directory.Exists(dir))
            return new string[0];
        string[] files = Directory.GetFiles(dir, pattern, SearchOption.AllDirectories);
        Array.Sort(files, StringComparer.Ordinal);
        return files;
    }

    private static T ReadXml<T>(string file)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
        using (XmlReader reader = XmlReader.Create(new StringReader(File.ReadAllText(file)), settings))
        {
            return (T)serializer.Deserialize(reader);
        }
    }

    public void LoadXmlDefs<T>(string folder, Action<T, int> callback, string pattern = "*.xml")
    {
        foreach (string file in GetFiles(folder, pattern))
        {
            try
            {
                T defs = ReadXml<T>(file);
                if (defs != null)
                    callback(defs, 0);
            }
            catch (Exception ex)
            {
                KLog.Err(file + "\n" + ex);
            }
        }
    }

    /// <summary>
    /// Lays the language texts of the folder over the defs of the same Name.
    /// </summary>
    public void DoXmlDefsLanguage<T>(string folder, Dictionary<string, T> defs)
    {
        if (IsBaseLanguage)
            return;
        foreach (string file in GetFiles(LanguagePath(folder), "*.xml"))
        {
            try
            {
                XmlTexts texts = ReadXml<XmlTexts>(file);
                if (texts == null || texts.texts == null)
                    continue;
                foreach (ObnoVo.XmlText t in texts.texts)
                {
                    T def;
                    if (t.Name != null && defs.TryGetValue(t.Name, out def))
                        GameUlt.FillText<T>(def, t);
                }
            }
            catch (Exception ex)
            {
                KLog.Err(file + "\n" + ex);
            }
        }
    }

    public void LoadTable(string folder, Action<KTabObject, int, string> callback, string pattern = "*.txt")
    {
        foreach (string file in GetFiles(folder, pattern))
        {
            KTabObject tab = KTabReader.Open(file, Encoding.UTF8, true);
            if (tab != null)
                callback(tab, 0, file);
        }
    }

    /// <summary>
    /// The language version of each table of the folder; none for the base language.
    /// </summary>
    public void LoadTableLanguage(string folder, Action<KTabObject, int, string> callback, string pattern = "*.txt")
    {
        if (IsBaseLanguage)
            return;
        LoadTable(LanguagePath(folder), callback, pattern);
    }

    /// <summary>
    /// Each table of the folder, taken from the language folder where it has a version there.
    /// </summary>
    public void LoadTableLanguageOveride(string folder, Action<KTabObject, int, string> callback, string pattern = "*.txt")
    {
        string root = GFileUtil.LocateFile(folder);
        foreach (string file in GetFiles(folder, pattern))
        {
            string rel = folder.TrimEnd('/') + "/" + Path.GetRelativePath(root, file).Replace("\\", "/");
            string path = GetFilePathOnly(rel, false);
            KTabObject tab = KTabReader.Open(path, Encoding.UTF8, true);
            if (tab != null)
                callback(tab, 0, path);
        }
    }

    /// <summary>
    /// The language version of a table, null when there is none.
    /// </summary>
    public KTabObject OpenTableLanguage(string file, Encoding encoding)
    {
        if (IsBaseLanguage)
            return null;
        return KTabReader.Open(LanguagePath(file), encoding, false);
    }

    /// <summary>
    /// The language version of a table if there is one, else the base table.
    /// </summary>
    public KTabObject OpenTableLanguageOveride(string file, Encoding encoding)
    {
        string path = GetFilePathOnly(file, false);
        if (path == null)
            return null;
        return KTabReader.Open(path, encoding, true);
    }

    /// <summary>
    /// The full path of an existing file, its language version first; null when it does not exist.
    /// </summary>
    public string GetFilePathOnly(string file, bool isFullPath)
    {
        if (isFullPath)
            return File.Exists(file) ? file : null;
        if (!IsBaseLanguage && !file.StartsWith("Language/"))
        {
            string lang = GFileUtil.LocateFile(LanguagePath(file));
            if (File.Exists(lang))
                return lang;
        }
        string path = GFileUtil.LocateFile(file);
        return File.Exists(path) ? path : null;
    }
}
