/*
 * Shows a bug report form whose send button passes the fields and one toggle to GameWatch, then
 * closes. While GameWatch is submitting or saving, reopening shows mode 1 in place of a cleared
 * form.
 */
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_Bug : Window
{
	private UI_WindowBug UIInfo;

	public static Wnd_Bug Instance
	{
		get
		{
			return UILogicMgr.GetWindow<Wnd_Bug>();
		}
	}

	private void ClearForm()
	{
		UIInfo.m_n98.text = null;
		UIInfo.m_n97.text = null;
		UIInfo.m_nLIanxi.text = null;
	}

	protected override void OnInit()
	{
		UIInfo = UI_WindowBug.CreateInstance();
		contentPane = UIInfo;
		closeButton = UIInfo.m_frame.m_n5;
		UIInfo.m_n99.onClick.Add(delegate
		{
			GameWatch.Instance.CreateBugReport(UIInfo.m_n98.text, UIInfo.m_n97.text, UIInfo.m_n100.selected, UIInfo.m_nLIanxi.text);
			Hide();
		});
		Center();
	}

	/// <summary>
	/// Puts the form back into mode 0 and empties the fields once a submission ends.
	/// </summary>
	public void FinishSubmitting()
	{
		UIInfo.m_Mode.selectedIndex = 0;
		ClearForm();
	}

	protected override void OnShowUpdate(params object[] objs)
	{
		if (GameWatch.Instance.isSubmitting || GameWatch.Instance.Saving)
		{
			UIInfo.m_Mode.selectedIndex = 1;
			return;
		}
		UIInfo.m_Mode.selectedIndex = 0;
		ClearForm();
	}

	protected override void OnHide()
	{
	}
}
