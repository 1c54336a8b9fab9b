// What the screen would show, as text: the scene, the cameras, the boards, the HUDs and meters, the
// animations played, the popups, and the sounds and music playing.
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Every method here turns live objects into plain strings and touches no state of its own;
    /// Lines is the entry point and calls Board, EditorBoard, Placemat and Popup once for each
    /// matching component, and each helper can also be called alone.
    /// </summary>
    public static class Show
    {
        /// <summary>
        /// The sections come in a fixed order: scene, cameras, boards, editor boards, FSMs,
        /// placemats, HUDs, meters, arrows, blast arrows, animators, popups, audio, in-app message,
        /// support. Within a section, lines follow the order of the object list.
        /// </summary>
        public static List<string> Lines()
        {
            var lines = new List<string> { "scene: " + SceneManager.GetActiveScene().name };
            // The list is materialised once, so every section below reads the same set of objects
            // and EngineHost.Objects is enumerated only one time.
            List<GameObject> objects = EngineHost.Objects().ToList();
            foreach (Camera camera in objects.SelectMany(o => o.GetComponents<Camera>()))
                lines.Add("camera " + camera.name + " on " + Screen.width + "x" + Screen.height + ": viewport " + camera.rect);
            // Shooters whose board is null are skipped before Board is called, since Rows reads
            // the board without a null check.
            foreach (BubbleShooter shooter in objects.SelectMany(o => o.GetComponents<BubbleShooter>()).Where(s => s.board != null))
                lines.AddRange(Board(shooter));
            // The cast to MonoBehaviour needs the board to be a component; an editor is listed
            // only while its board's GameObject is active in the hierarchy.
            foreach (QuameVio.BubbleShooter.LevelEditor.LevelEditor editor in objects.SelectMany(o => o.GetComponents<QuameVio.BubbleShooter.LevelEditor.LevelEditor>()).Where(e => e.board != null && ((MonoBehaviour)e.board).gameObject.activeInHierarchy))
                lines.AddRange(EditorBoard(editor));
            // FSMs without a template are left out, and so are FSMs on the same object as a
            // BubbleShooter.
            foreach (PlayMakerFSM fsm in objects.SelectMany(o => o.GetComponents<PlayMakerFSM>()).Where(f => f.template != null && f.GetComponent<BubbleShooter>() == null))
                lines.Add("fsm " + fsm.FsmName + ": " + fsm.ActiveStateName);
            foreach (PlacematPresenter placemat in objects.SelectMany(o => o.GetComponents<PlacematPresenter>()))
                lines.AddRange(Placemat(placemat));
            // The two HUD kinds are joined as one MonoBehaviour sequence. Each text's path has the
            // HUD's path and the slash cut off, so a HUD at "Canvas/Hud" with a text at
            // "Canvas/Hud/Score/Label" shows "Score/Label". Texts that are empty are dropped.
            foreach (MonoBehaviour hud in objects.SelectMany(o => o.GetComponents<LannodexGameplayHud>()).Where(h => h.isOn).Concat<MonoBehaviour>(objects.SelectMany(o => o.GetComponents<CollectionHudManager>()).Where(h => h.isActiveAndEnabled)))
                lines.Add("hud: " + string.Join(", ", hud.GetComponentsInChildren<UnityEngine.UI.Text>().Where(t => !string.IsNullOrEmpty(t.text)).Select(t => PathOf(t.transform).Substring(PathOf(hud.transform).Length + 1) + "=\"" + t.text + "\"")));
            // When the meter has no LannodexGameplayHud parent, the null-conditional yields null,
            // and null != false is true, so the meter is shown. Under a HUD it is shown only while
            // that HUD is on. A fill of 0.5 prints as "0.50".
            foreach (ImageFillMeter meter in objects.SelectMany(o => o.GetComponents<ImageFillMeter>()).Where(m => m.isActiveAndEnabled && m.GetComponentInParent<LannodexGameplayHud>()?.isOn != false))
                lines.Add("meter " + PathOf(meter.transform) + ": " + meter.fillAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
            foreach (BounceArrow arrow in objects.SelectMany(o => o.GetComponents<BounceArrow>()).Where(a => a.isActiveAndEnabled))
                lines.Add("arrow " + PathOf(arrow.transform) + " at " + arrow.transform.position);
            // The three-way blast's direction arrow (the editor shows it): its rotation.
            foreach (Transform arrow in objects.SelectMany(o => o.GetComponents<ThreeWayBlastEditorScript>()).Select(b => b.transform.Find("Arrow")).Where(a => a.gameObject.activeInHierarchy))
            {
                // The grid coordinates come from the bubble above the arrow. The angle is rounded
                // to whole degrees with the invariant culture, so 89.6 prints as "90".
                IBubble bubble = arrow.GetComponentInParent<IBubble>();
                lines.Add("blast arrow at " + bubble.col + "," + bubble.row + ": rotation " + arrow.localRotation.eulerAngles.z.ToString("0", System.Globalization.CultureInfo.InvariantCulture));
            }
            // Bubbles' and placemat characters' animators are left out: the board and the placemat lines show them.
            foreach (Animator animator in objects.SelectMany(o => o.GetComponents<Animator>()).Where(a => a.GetComponentInParent<IBubble>() == null && a.GetComponentInParent<PlacematNpc>() == null))
                lines.Add("animator " + PathOf(animator.transform) + ": " + string.Join(", ", animator.history));
            // Each open popup gives exactly one line; see Popup.
            foreach (AnimatorPopup popup in objects.SelectMany(o => o.GetComponents<AnimatorPopup>()).Where(p => p.isOn))
                lines.Add(Popup(popup));
            // Sources set to loop count as music, and every other playing source counts as a
            // sound.
            foreach (AudioSource source in objects.SelectMany(o => o.GetComponents<AudioSource>()).Where(s => s.isPlaying))
                lines.Add((source.loop ? "music playing: " : "sound playing: ") + source.clip.name);
            // Only the most recent entry in shownMessages is named.
            SwrveComponent swrve = Object.FindObjectOfType<SwrveComponent>();
            if (swrve != null && swrve.SDK.IsMessageDisplaying())
                lines.Add("in-app message " + swrve.SDK.shownMessages.Last() + " [buttons: InAppMessage]");
            if (ZDKUI.IsDisplayed) lines.Add("support: help center");
            return lines;
        }

        /// <summary>The edited board: its rows as letters, then the two brushes.</summary>
        public static IEnumerable<string> EditorBoard(QuameVio.BubbleShooter.LevelEditor.LevelEditor editor)
        {
            // The rows use the "editor " prefix so they can be told apart from gameplay boards. A
            // brush that is null prints as "none".
            foreach (string row in Rows(editor.board, "editor ")) yield return row;
            yield return "brushes: paint 1 " + (editor.activePaint1 == null ? "none" : editor.activePaint1.name) + ", paint 2 " + (editor.activePaint2 == null ? "none" : editor.activePaint2.name);
        }

        /// <summary>The board as rows of letters (odd rows shifted), then the queue and the shots left.</summary>
        public static IEnumerable<string> Board(BubbleShooter shooter)
        {
            // The boss's segment index is printed plus one, so index 0 shows "segment 1".
            foreach (string row in Rows(shooter.board, "board ")) yield return row;
            if (shooter is BossBubbleShooter boss)
                yield return "boss life: " + boss.bossLife.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " (segment " + (boss.segmentIndex + 1) + ")";
            // Queue bubbles use the same letters as the board. The count comes from bubbleCount,
            // not from the number of letters.
            if (shooter.bubbleQueue != null)
                yield return "queue: " + string.Join(" ", shooter.bubbleQueue.bubbles.Select(Letter)) + " (shots left " + shooter.bubbleQueue.bubbleCount + ")";
        }

        /// <summary>A board's rows as letters after the prefix, odd rows shifted.</summary>
        static IEnumerable<string> Rows(IBoard board, string prefix)
        {
            // Rows run from 0 through lastOccupiedRow inclusive, so empty rows below the last
            // filled one are not printed.
            for (int row = 0; row <= board.lastOccupiedRow; row++)
            {
                var cells = new List<string>();
                // A row's width is however many columns pass IsValidGridPosition from 0 onward, so
                // even and odd rows can differ in length. When a position holds several cells, the
                // last one is shown; an empty position prints ".".
                for (int col = 0; board.IsValidGridPosition(VectorHex.FromColumnRowCoordinates(col, row)); col++)
                    cells.Add(Letter(board.GetCells(VectorHex.FromColumnRowCoordinates(col, row)).LastOrDefault()));
                // Odd rows get one extra leading space. With single-letter cells joined by spaces,
                // odd rows sit half a cell to the right, for example "board R G ." above "board  B
                // y".
                yield return prefix + (row % 2 == 0 ? "" : " ") + string.Join(" ", cells);
            }
        }

        /// <summary>The placemat: its location, scroll and zoom, then its characters front to back (position, carried, mission giver), each followed by the coin bag it holds (its coins).</summary>
        public static IEnumerable<string> Placemat(PlacematPresenter placemat)
        {
            // The placemat object must also carry a ScrollRect. Zoom is read from the content's x
            // scale alone. These numbers use the current culture's format, unlike the invariant
            // format used elsewhere in this class.
            var scroll = placemat.GetComponent<UnityEngine.UI.ScrollRect>();
            yield return "placemat " + placemat.CurrentLocationId + ": scroll (" + scroll.horizontalNormalizedPosition.ToString("0.00") + ", " + scroll.verticalNormalizedPosition.ToString("0.00") + "), zoom " + scroll.content.localScale.x.ToString("0.00");
            // Sorting by descending sibling index puts last-drawn siblings first. In a UI
            // hierarchy those are the ones drawn on top, so the front character comes first.
            foreach (PlacematNpc npc in placemat.GetPlacematNpcs().OrderByDescending(n => n.transform.GetSiblingIndex()))
            {
                yield return "npc " + npc.uniqueNpcId + " (" + npc.npcId + ") at (" + npc.rectTransform.anchoredPosition.x.ToString("0") + ", " + npc.rectTransform.anchoredPosition.y.ToString("0") + ")"
                    + (npc.character != null && npc.character.pickedUp ? " carried" : "") + (npc.isMissionGiver ? " mission giver" : "");
                // Bags anywhere under the character are included, but only those holding more than
                // zero coins.
                foreach (CoinBag bag in npc.GetComponentsInChildren<CoinBag>().Where(b => b.coinCount > 0))
                    yield return "coin bag " + bag.name + " by " + npc.uniqueNpcId + ": " + bag.coinCount + " coins";
            }
        }

        /// <summary>A bubble as a letter: its colour's initial, else the initial of its kind in lower case.</summary>
        public static string Letter(IBubble bubble)
        {
            // An empty cell or empty queue slot shows as ".".
            if (bubble == null) return ".";
            BubbleColorMask color = bubble.bubbleColorMask;
            // A single colour shows as its enum name's first letter in upper case, so a colour
            // named Blue gives "B".
            if (color.IsSingleColor()) return color.ToString().Substring(0, 1).ToUpperInvariant();
            // Any other bubble shows as its runtime type name's initial in lower case, so a type
            // named BombBubble gives "b". Case is therefore what separates colours from kinds.
            return bubble.GetType().Name.Substring(0, 1).ToLowerInvariant();
        }

        /// <summary>An open popup: its name, the texts it shows and the buttons that can be tapped.</summary>
        public static string Popup(AnimatorPopup popup)
        {
            // Texts show the component's name and its content. Buttons are listed only when
            // interactable, but toggles are always listed with their on or off state. Buttons and
            // toggles share one space-separated bracket.
            var texts = popup.GetComponentsInChildren<UnityEngine.UI.Text>().Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.name + "=\"" + t.text + "\"");
            var buttons = popup.GetComponentsInChildren<UnityEngine.UI.Button>().Where(b => b.interactable).Select(b => b.name);
            var toggles = popup.GetComponentsInChildren<UnityEngine.UI.Toggle>().Select(t => t.name + (t.isOn ? " on" : " off"));
            return "popup " + popup.name + ": " + string.Join(", ", texts) + " [buttons: " + string.Join(" ", buttons.Concat(toggles)) + "]";
        }

        public static string PathOf(Transform t)
        {
            // The path is built recursively from the root down, joined by "/", for example
            // "Canvas/Hud/Score".
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }
    }
}
