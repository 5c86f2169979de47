/*
 * Every half second of unscaled time, re-applies LumberjackArt decoration to the Camp on the same
 * object, and does nothing while the camp or its model is missing.
 */
using Eremite.Buildings;
using UnityEngine;

namespace Obmevik.ExpandedPostgame {
    /// <summary>Keeps the camp decorations synchronized without patching native building events.</summary>
    sealed class LumberjackDecorationSync : MonoBehaviour {
        Camp camp;
        float nextCheck;

        void Awake() { camp = GetComponent<Camp>(); }

        void Update() {
            if (camp == null || camp.model == null || Time.unscaledTime < nextCheck) return;
            nextCheck = Time.unscaledTime + .5f;
            LumberjackArt.Decorate(camp);
        }
    }
}
