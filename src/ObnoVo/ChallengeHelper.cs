/*
 * Runs a challenge scenario chosen by an integer flag. Enter turns off autosave and starts a
 * coroutine that waits one second, then shows the tutorial pages for that flag. Step is polled
 * repeatedly and checks the flag's win condition each time, calling Finished once it holds.
 * Finished shows a completion message and sets IsFinished, so later Step calls return at once.
 * Flags other than 1 and 2 show no pages and never finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    public class ChallengeHelper
    {
        /// <summary>
        /// Selects which tutorial pages and which completion check apply; only the values 1 and 2
        /// are handled.
        /// </summary>
        private int Flag;
        /// <summary>
        /// Set only by Finished; it makes Step return early and keeps the completion message from
        /// being shown twice.
        /// </summary>
        private bool IsFinished;

        public ChallengeHelper(int flag)
        {
            this.Flag = flag;
        }
        
        public void Enter()
        {
            GameMain.Instance.CloseAutoSave = true;
            // ChallengeHelper has no MonoBehaviour base, so the coroutine has to be started on
            // GameWatch's instance.
            GameWatch.Instance.StartCoroutine(ShowMsg());
        }

        IEnumerator ShowMsg()
        {
            yield return new WaitForSeconds(1f);
            // Each case yields its pages one after another, in the order written.
            switch (Flag)
            {
                case 1:
                    //甲
                    yield return Wnd_Teach.ShowTeach(0, TFMgr.Get("此间房屋中，[color=#ff0000]床铺风水[/color]出了问题。房屋主人终日被噩梦缠身，请尝试调整床铺风水，使之化凶为吉。"), "ui/TX/JD1");
                    yield return Wnd_Teach.ShowTeach(0, TFMgr.Get("所谓风水，指的是目标建筑五行属性，与所在位置五行分布的融洽关系。\n例如：[color=#ff0000]火属性[/color]的建筑在[color=#ff0000]水属性[/color]的环境中，就会因[color=#ff0000]水克火[/color]的原因而风水不好。\n[color=#ff0000]火属性[/color]的建筑在[color=#ff0000]木属性[/color]的环境中，因[color=#ff0000]木生火[/color]之故，风水就会很棒。\n在屏幕左上角可以随时查看五行生克关系。"), "ui/TX/JD2");
                    yield return Wnd_Teach.ShowTeach(0, TFMgr.Get("你可以通过屏幕左上角的太极图来进入风水视图，在风水试图下，屏幕中央的五边形即为鼠标所在位置的五行分布。"), "ui/TX/JD3");
                    yield return Wnd_Teach.ShowTeach(0, TFMgr.Get("[color=#ff0000]装饰性建筑[/color]/[color=#ff0000]地板[/color]/[color=#ff0000]墙壁[/color]根据其主材料不同可以改变附近的五行分布，请尝试使用合适的材料去改换床铺附近的建筑，使之风水化凶为吉。"), "ui/TX/JD4");
                    break;
                case 2:
                    //乙
                    yield return Wnd_Teach.ShowTeach(0, TFMgr.Get("一座深山中的大宅因风水不好而频发怪事，请尝试改善大宅中的四个房间的风水，使之化凶为吉。\n可以点击房间中的空地来选中房间。"), "ui/TX/KN1");
                    yield return Wnd_Teach.ShowTeach(0, TFMgr.Get("房间风水与房内风水建筑的风水有关，此外还因使房间[color=#ff0000]布局[/color]处于恰当状态，无论拥挤或空旷都会影响房间风水。"), "ui/TX/KN2");
                    break;
            }
        }

        public void Step(float dt)
        {
            if (IsFinished)
                return;

            switch (Flag)
            {
                case 1:
                    //甲
                    //摆放床铺且风水成功
                    var b = World.Instance.map.Things.FindBuilding(null, 9999, "Sleep", 0, false, false, 1, 9999, (bd) => {
                        if (bd.AtRoom == null)
                            return false;
                        // Ranks compare as enum values, and here a rank must be strictly lower
                        // than Funny to pass.
                        if (bd.FengShui < g_emFengshuiRank.Funny)
                            return true;
                        return false;
                    }, null, true);
                    if (b != null)
                        Finished();
                    break;
                case 2:
                    //乙
                    //存在4间风水合格的室内
                    int count = AreaMgr.Instance.GetAreaCount((a)=>
                    {
                        if (a.def.Name != "Room")
                            return false;
                        // Only rooms ranked above Funny are rejected, so a room ranked exactly
                        // Funny counts here, unlike the strict test for flag 1.
                        if ((a as AreaRoom).FengShui > g_emFengshuiRank.Funny)
                            return false;
                        return true;
                    });
                    // Four or more qualifying rooms finish the challenge; with three good rooms
                    // Step keeps checking.
                    if (count >= 4)
                        Finished();
                    break;
            }
        }

        private void Finished()
        {
            // Guards the message and flag, since Finished can be reached again from the same Step
            // logic.
            if (IsFinished)
                return;

            Wnd_Teach.Instance.Show(TFMgr.Get("恭喜你完成挑战！您可以回到主菜单选择其他内容或者继续游戏。"), "ui/Teach/teach7");
            IsFinished = true;
        }
    }
}
