/*
 * Nudges a pressed button's label 2 units down: the child named Label moves on a left-button press
 * over an interactable Button and returns to the position captured in Awake on release, exit or
 * disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Obmevik.ExpandedPostgame
{
    // Moves the button label down while the button is pressed.
    internal sealed class OutpostPressFeedback : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        private RectTransform label;
        private Vector2 resting;
        private void Awake() { label = transform.Find("Label") as RectTransform; if (label != null) resting = label.anchoredPosition; }
        public void OnPointerDown(PointerEventData data)
        {
            if (data.button == PointerEventData.InputButton.Left && GetComponent<Button>().IsInteractable() && label != null)
                label.anchoredPosition = resting + new Vector2(0f, -2f);
        }
        public void OnPointerUp(PointerEventData data) { ResetLabel(); }
        public void OnPointerExit(PointerEventData data) { ResetLabel(); }
        /// <summary>
        /// Resetting on disable covers a button hidden mid-press, which receives no pointer-up.
        /// </summary>
        private void OnDisable() { ResetLabel(); }
        private void ResetLabel() { if (label != null) label.anchoredPosition = resting; }
    }
}
