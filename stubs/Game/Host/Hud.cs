// Stand-in for the game, host side: the settlement's HUD as its scene holds it (reputation bar, result screen, game menu, codex).
using System.Collections.Generic;
using System.Reflection;
using Eremite.View;
using Eremite.View.HUD.Orders;
using Eremite.View.HUD.Result;
using Eremite.View.Popups;
using Eremite.View.UI.Wiki;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Eremite
{
    public static partial class GameHost
    {
        // The HUD canvas: the reputation bar shown, the popups it opens later hidden.
        public static Canvas ShowHud()
        {
            var canvas = Rect("HUD", null, new Vector2(1920, 1080)).gameObject.AddComponent<Canvas>();
            var bar = Rect("Reputation Bar", canvas.transform, new Vector2(400, 24)).gameObject.AddComponent<ReputationBar>();
            var fill = Rect("Positive Fill", bar.transform).gameObject.AddComponent<Slider>();
            fill.fillRect = Rect("Fill", Rect("Fill Area", fill.transform));
            Wire(bar, "positiveFill", fill);

            var popup = Popup<GameResultPopup>("Result Popup", canvas);
            var content = Rect("Content", popup.transform);
            var right = Rect("RightPanel", content, new Vector2(400, 700));
            right.anchoredPosition = new Vector2(400, 0);
            var panel = Rect("Progression", content).gameObject.AddComponent<GameProgressionPanel>();
            var slot = Rect("Goal", panel.transform, new Vector2(300, 96)).gameObject.AddComponent<GoalProgressionSlot>();
            Rect("Frame", slot.transform).gameObject.AddComponent<Image>().sprite = Icon("Goal Frame");
            Wire(slot, "icon", Rect("Icon", slot.transform, new Vector2(84, 84)).gameObject.AddComponent<Image>());
            Wire(slot, "amountText", Label("Amount", slot.transform, ""));
            Wire(panel, "goalsSlots", new List<GoalProgressionSlot> { slot });
            Wire(popup, "progressionPanel", panel);
            Wire(popup, "content", content);
            Wire(popup, "rewardsRect", Rect("Rewards", content));
            Wire(popup, "headerText", Label("Header", content, ""));
            Wire(popup, "descText", Label("Description", content, ""));
            Wire(popup, "menuButton", Button("Menu Button", content, "WORLD MAP"));
            var continueButton = Button("Continue Button", content, "CONTINUE");
            continueButton.onClick.AddListener(popup.Hide);
            Wire(popup, "continueButton", continueButton);
            Wire(popup, "decisionPopup", Popup<DecisionPopup>("Decision Popup", canvas));

            Popup<GameMenuPopup>("Game Menu", canvas);
            ShowBuildingsPanel(canvas);
            var wiki = Popup<WikiBuildingsPanel>("Wiki Buildings", canvas);
            var preview = Rect("Simple Preview", wiki.transform).gameObject.AddComponent<SimplePreview>();
            Wire(preview, "descText", Label("Description", preview.transform, ""));
            Wire(preview, "specializationText", Label("Specialization", preview.transform, ""));
            Wire(wiki, "simplePreview", preview);
            CreateTradePanel(canvas);
            return canvas;
        }

        private static RectTransform Rect(string name, Transform parent, Vector2? size = null)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            if (size == null) { rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; }
            rect.sizeDelta = size ?? Vector2.zero;
            return rect;
        }

        private static T Popup<T>(string name, Canvas canvas) where T : Component
        {
            var popup = Rect(name, canvas.transform, new Vector2(1200, 800)).gameObject;
            popup.SetActive(false);
            return popup.AddComponent<T>();
        }

        private static TMP_Text Label(string name, Transform parent, string text)
        {
            var label = Rect(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        private static Button Button(string name, Transform parent, string text)
        {
            var button = Rect(name, parent, new Vector2(240, 48)).gameObject.AddComponent<Button>();
            Label("Text", button.transform, text);
            return button;
        }

        // Sets a serialized private field, declared on the type or a base, as the scene's prefab does.
        private static void Wire(object target, string field, object value)
        {
            var type = target.GetType();
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) == null) type = type.BaseType;
            type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).SetValue(target, value);
        }
    }
}
