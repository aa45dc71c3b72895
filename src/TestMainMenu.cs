/*
 * Awake sets FairyGUI's default font from Settings/font.txt before Start adds the UI packages,
 * starts the background music and shows the main menu.
 */
using System.Collections.Generic;
using ObnoVo;
using System.IO;
using UnityEngine;
using DG.Tweening;
using FairyGUI;

public class TestMainMenu : MonoBehaviour
{

    List<string> saves = new List<string>();
    List<string> replays = new List<string>();

    private void Awake()
    {
        UpdateFont();
    }

    private void Start()
    {
        UIPackage.AddPackage("UIData/InGame");
        UIPackage.AddPackage("UIData/GSQ");

        GameWatch.Instance.NormalBegin = true;
        GameWatch.Instance.PlayUnder2("bgm2");

        Wnd_MainMenu.Show();

    }


    private void UpdateFont()
    {
        string path = GFileUtil.LocateFile("Settings/font.txt");
        // The fallback font is used only when the file is missing; an existing but empty file
        // leaves the default font unchanged.
        if (File.Exists(path))
        {
            string fontName = GFileUtil.ReadTXT(path);
            if(!string.IsNullOrEmpty(fontName))
                UIConfig.defaultFont = fontName;
        }
        else
            UIConfig.defaultFont = "Microsoft YaHei";

    }


    private void ShowMenu()
    {
        
    }
}
