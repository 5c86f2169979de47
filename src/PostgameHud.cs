/*
 * Draws a postgame reputation bar over the game's native reputation slider, with clickable diamond
 * markers for reward milestones. Bind builds two overlays: a gold fill inside the slider's fill
 * area, and a marker layer on the root canvas that is re-aligned to the fill area's on-screen
 * rectangle every LateUpdate. Refresh shows everything only while a started, not departed run has
 * a positive target. It rebuilds markers when the target changes, then updates each marker. Each
 * RewardMarker owns a hover tooltip kept in the marker layer and hides itself once all of its
 * milestones are selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eremite.View.HUD.Result;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Obmevik.ExpandedPostgame {
public sealed class PostgameHud : MonoBehaviour {
  /// <summary>
  /// Reused buffer for GetWorldCorners, so per-frame alignment allocates nothing.
  /// </summary>
  private readonly Vector3[] corners = new Vector3[4];
  private readonly List<RewardMarker> markers = new List<RewardMarker>();
  private PostgameState state;
  private RectTransform layer;
  private RectTransform goldFill;
  private RectTransform markerLayer;
  private RectTransform fillArea;
  /// <summary>
  /// The reputation target the current markers were built for; zero forces a rebuild on the next
  /// visible refresh.
  /// </summary>
  private int renderedTarget;

  public void Bind(Slider original, PostgameState current) {
    if (original == null || original.fillRect == null)
      throw new ArgumentException("Native reputation slider is required.");
    Clear();
    state = current;
    fillArea = (RectTransform)original.fillRect.parent;
    var canvas = original.GetComponentInParent<Canvas>().rootCanvas;
    // Sits on the root canvas rather than inside the slider, so markers and tooltips can extend
    // past the slider's masks and layout. Anchoring it at the canvas pivot makes localPosition
    // match canvas-space points.
    markerLayer = NewRect("Postgame reward ticks", canvas.transform);
    markerLayer.pivot = Vector2.zero;
    markerLayer.anchorMin = markerLayer.anchorMax =
      ((RectTransform)canvas.transform).pivot;
    layer = NewRect("Expanded Postgame", original.fillRect.parent);
    layer.anchorMin = Vector2.zero;
    layer.anchorMax = Vector2.one;
    layer.offsetMin = Vector2.zero;
    layer.offsetMax = Vector2.zero;
    layer.gameObject.SetActive(false);
    goldFill = NewRect("Postgame reputation", layer);
    // Pinned to the right edge, so the gold bar grows leftward as Refresh lowers anchorMin.x.
    goldFill.anchorMin = new Vector2(1f, 0f);
    goldFill.anchorMax = new Vector2(1f, 1f);
    goldFill.offsetMin = Vector2.zero;
    goldFill.offsetMax = Vector2.zero;
    var image = goldFill.gameObject.AddComponent<Image>();
    image.color = new Color(1f, .77f, .20f, 1f);
    image.raycastTarget = false;
    Refresh();
  }

  private void LateUpdate() { Refresh(); }

  private void Refresh() {
    if (layer == null) return;
    bool show = state != null && state.Started && !state.Departed &&
                state.ReputationTarget > 0;
    if (layer.gameObject.activeSelf != show) layer.gameObject.SetActive(show);
    // Markers follow the fill area's visibility as well, since they are not its children and would
    // otherwise stay on screen.
    markerLayer.gameObject.SetActive(show && fillArea.gameObject.activeInHierarchy);
    if (!show) return;
    // GetWorldCorners fills lower-left, upper-left, upper-right, lower-right, so indexes 0 and 2
    // span the rectangle.
    fillArea.GetWorldCorners(corners);
    var canvas = (RectTransform)markerLayer.parent;
    var lowerLeft = canvas.InverseTransformPoint(corners[0]);
    var upperRight = canvas.InverseTransformPoint(corners[2]);
    markerLayer.localPosition = lowerLeft;
    markerLayer.sizeDelta = new Vector2(
      upperRight.x - lowerLeft.x, upperRight.y - lowerLeft.y);
    // Keeps the marker layer drawn above other canvas children added after it.
    markerLayer.SetAsLastSibling();
    if (renderedTarget != state.ReputationTarget) BuildMarkers();
    // If Completion yields 0.25, anchorMin.x becomes 0.75 and gold covers the right quarter of the
    // bar.
    goldFill.anchorMin = new Vector2(1f - (float)Rules.Completion(
      state.Reputation, state.ReputationTarget), goldFill.anchorMin.y);
    foreach (var marker in markers) marker.Refresh(state);
  }

  private void BuildMarkers() {
    foreach (var marker in markers) if (marker != null)
      UnityEngine.Object.Destroy(marker.gameObject);
    markers.Clear();
    renderedTarget = state.ReputationTarget;
    // Milestones at the same reputation share one diamond, except that blueprint rewards get their
    // own diamond below the bar and others sit above it.
    var groups = Rules.VisibleMilestones(state)
      .GroupBy(m => new {
             m.Reputation, Blueprint = m.Reward == RewardKind.BlueprintChoice ||
                                       m.Reward == RewardKind.WildcardBlueprint });
    foreach (var group in groups) {
      var grouped = group.ToArray();
      var node = NewRect("Reward at " + group.Key.Reputation, markerLayer);
      // Measured from the right to match the gold fill. For example, 250 of a 1000 target gives
      // 0.75.
      float ratio = 1f - group.Key.Reputation / (float)renderedTarget;
      node.anchorMin = node.anchorMax = new Vector2(
        ratio, group.Key.Blueprint ? 0f : 1f);
      node.sizeDelta = new Vector2(12f, 12f);
      node.anchoredPosition = new Vector2(0f, group.Key.Blueprint ? -5f : 5f);
      var diamond = node.gameObject.AddComponent<RewardDiamond>();
      ColorUtility.TryParseHtmlString(Rules.RewardColor(grouped[0].Reward), out var color);
      diamond.color = color;
      diamond.raycastTarget = true;
      var marker = node.gameObject.AddComponent<RewardMarker>();
      marker.Ids = grouped.Select(c => c.Id).ToArray();
      marker.Initialize(group.Key.Reputation, diamond.color,
        string.Join("\n", grouped.Select(c => Rules.RewardLabel(c.Reward))),
        markerLayer);
      markers.Add(marker);
    }
  }

  /// <summary>
  /// Hides the overlays with the HUD; the marker layer lives outside this object and would not hide
  /// on its own.
  /// </summary>
  private void OnDisable() {
    if (layer != null) layer.gameObject.SetActive(false);
    if (markerLayer != null) markerLayer.gameObject.SetActive(false);
  }
  private void OnDestroy() { Clear(); }
  /// <summary>
  /// Destroying the marker layer also removes the markers under it, which is why the list is only
  /// cleared here.
  /// </summary>
  private void Clear() {
    if (layer != null) UnityEngine.Object.Destroy(layer.gameObject);
    if (markerLayer != null) UnityEngine.Object.Destroy(markerLayer.gameObject);
    markerLayer = null;
    layer = null; goldFill = null; renderedTarget = 0; markers.Clear();
  }
  internal static RectTransform NewRect(string name, Transform parent) {
    var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
    rect.SetParent(parent, false);
    return rect;
  }
}

public sealed class RewardMarker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
  private RectTransform tooltip;
  private TextMeshProUGUI text;
  private int threshold;
  internal int[] Ids;
  private string rewards;
  private bool reached;
  private Color color;

  internal void Initialize(int point, Color markerColor, string labels,
                           RectTransform layer) {
    threshold = point; color = markerColor; rewards = labels;
    tooltip = PostgameHud.NewRect("Reward details", layer);
    tooltip.anchorMin = tooltip.anchorMax = new Vector2(.5f, 1f);
    tooltip.pivot = new Vector2(.5f, 0f);
    tooltip.anchoredPosition = new Vector2(0f, 18f);
    // Grows by 24 per extra label line; three rewards hold two newlines, giving 56 + 48 = 104.
    tooltip.sizeDelta = new Vector2(280f, 56f + 24f * labels.Count(c => c == '\n'));
    var image = tooltip.gameObject.AddComponent<Image>();
    image.color = new Color(.035f, .060f, .035f, .98f); image.raycastTarget = false;
    var labelRect = PostgameHud.NewRect("Label", tooltip);
    labelRect.anchorMin = Vector2.zero; labelRect.anchorMax = Vector2.one;
    labelRect.offsetMin = new Vector2(8f, 4f); labelRect.offsetMax = new Vector2(-8f, -4f);
    text = labelRect.gameObject.AddComponent<TextMeshProUGUI>();
    text.fontSize = 18f; text.enableAutoSizing = false;
    text.alignment = TextAlignmentOptions.Center; text.raycastTarget = false;
    tooltip.gameObject.SetActive(false);
  }

  internal void Refresh(PostgameState state) {
    // A marker hides only when every grouped milestone is selected, so a partly claimed group
    // stays visible.
    bool claimed = Ids.All(id => state.SelectedMilestones.Contains(id));
    gameObject.SetActive(!claimed);
    reached = state.Reputation >= threshold;
    GetComponent<RewardDiamond>().color = color;
    if (text != null)
      text.text = $"{threshold} reputation{(reached ? " — reached" : "")}\n{rewards}";
  }
  public void OnPointerEnter(PointerEventData eventData) {
    if (tooltip == null) return;
    // The tooltip is a sibling of the markers, so it is moved last to draw over them.
    tooltip.SetAsLastSibling();
    tooltip.gameObject.SetActive(true);
  }
  public void OnPointerExit(PointerEventData eventData) {
    if (tooltip != null) tooltip.gameObject.SetActive(false);
  }
  private void OnDisable() {
    if (tooltip != null) tooltip.gameObject.SetActive(false);
  }
  /// <summary>
  /// The tooltip is parented to the marker layer, not to this marker, so it must be destroyed
  /// explicitly.
  /// </summary>
  private void OnDestroy() { if (tooltip != null) UnityEngine.Object.Destroy(tooltip.gameObject); }
}
}
