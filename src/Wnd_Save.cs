/*
 * Save dialog that pauses the game while it is open and lists existing manual saves, newest first.
 * Showing the window fills the name field with a timestamp and rescans the saves folder. That scan
 * also refills the names list, which the save button checks to decide whether to ask before
 * overwriting. Per-row delete buttons remove the file and its row after confirmation, and hiding
 * resumes the game only if this window paused it.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;
using System.IO;

public class Wnd_Save : Window
{
    private UI_Wnd_Save UIInfo;
    /// <summary>
    /// True only while this window holds the pause, so repeated shows do not pause twice and hiding
    /// does not resume a pause made elsewhere.
    /// </summary>
    private bool pause;
    List<string> names = new List<string>();

    public static Wnd_Save Instance { get { return UILogicMgr.GetWindow<Wnd_Save>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_Save.CreateInstance();
        this.contentPane = UIInfo;
        UIInfo.opaque = false;
        this.modal = true;
        this.closeButton = UIInfo.m_frame.m_n5;
        // The input rejects characters not allowed in file names, such as backslash, slash, colon,
        // asterisk, quotes and the pipe, plus the comma.
        UIInfo.m_input.m_title.restrict = "^[^\\\\/:*?\"<>|,]+$";
        UIInfo.m_n3.onClick.Add(delegate ()
        {
            string name = UIInfo.m_input.text;
            name = name.Trim();
            // The name is trimmed and checked for blocked words before the empty check, so a
            // whitespace-only name reaches the second message.
            if (GameUlt.WordCheck(name))
            {                
                Wnd_Message.Show(TFMgr.Get("文中含有敏感词汇，请斟酌后重书。")
                , 1, null);
                return;
            }

            if (string.IsNullOrEmpty(name))
            {                
                Wnd_Message.Show(TFMgr.Get("请输入存档名"), 1, null);
                return;
            }

            // An existing name is saved over only when the confirmation returns "1"; a new name is
            // saved at once.
            if (names.Contains(name))
            {                
                Wnd_Message.Show(string.Format(TFMgr.Get("确定要覆盖存档{0}吗？"), name),
                                   2, (string rs) =>
                                    {
                                        if (rs == "1")
                                        {
                                            MainManager.Instance.DoSave(name);
                                        }
                                    }, true, TFMgr.Get("存档"));
            }
            else
            {
                MainManager.Instance.DoSave(name);
            }
        });


    }

    void OnClickDel(FairyGUI.EventContext context)
    {        
        // The delete button sits inside the row, so its parent is the row whose data holds the
        // save name.
        GComponent item = ((GObject)context.sender).parent;
        string name = (string)item.data;        
        string fileName = GFileUtil.LocateFile( string.Format("/saves/{0}.save",name) );
        Wnd_Message.Show(string.Format(TFMgr.Get("确定要删除存档{0}吗？这将不可逆转。"), name)
            , 2
            , (string rs) => { if (rs == "1") { File.Delete(fileName); UIInfo.m_n2.RemoveChild(item); } }
            , true);
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        Center();
        // Underscores replace colons in the time part, since the name filter would reject colons.
        string name = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");
        UIInfo.m_input.text = name;
        UpdateSaveFile();        
        if (!pause)
        {
            MainManager.Instance.Pause(true);
            pause = true;
        }
    }

    void UpdateSaveFile()
    {
        string dir = GFileUtil.LocateFile("saves");
        if (!System.IO.Directory.Exists(dir))
            return;
        names.Clear();
        System.IO.FileInfo[] files = new System.IO.DirectoryInfo(GFileUtil.LocateFile("saves")).GetFiles("*.save", System.IO.SearchOption.TopDirectoryOnly);
        List<FileInfo> list = new List<System.IO.FileInfo>(files);
        // Sorts by write time in descending order, so the newest save comes first.
        list.Sort((a, b) => b.LastWriteTime.CompareTo(a.LastWriteTime));
        UIInfo.m_n2.RemoveChildrenToPool();       
        foreach (FileInfo file in list)
        {
            // Strips the five-character ".save" extension; for example "Farm1.save" becomes
            // "Farm1".
            string ximing =  file.Name.Remove(file.Name.Length - 5);
            // Auto saves are left out of both the list and names.
            if (ximing.StartsWith("AutoSave"))
            {
                continue;
            }
            UI_LoadLable lab = UIInfo.m_n2.AddItemFromPool() as UI_LoadLable;            
            lab.title = ximing;
            lab.data = ximing;
            lab.tooltips = file.LastWriteTime.ToString();
            names.Add(ximing);
            lab.onClick.Add(delegate() { UIInfo.m_input.text = ximing; });
        
            lab.m_n113.onClick.Add(OnClickDel);
        
        
        }
    }
    
    protected override void OnHide()
    {
        if (pause)
        {
            MainManager.Instance.Play();        
            pause = false;
        }
    }
}
