/*
 * A UI component that invokes its Reset callback on a right-click and ignores other buttons.
 * Nothing happens when Reset is unset.
 */
using System;
using Eremite;
using Eremite.Buildings;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Model.Orders;
using Eremite.Model.State;
using Eremite.Services;
using Eremite.View.HUD;
using Eremite.View.HUD.Construction;
using Eremite.View.HUD.Orders;
using HarmonyLib;
using QFSW.QC;
using UnityEngine;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame
{
    internal sealed class ResetDeliverySelection : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
    {
        internal Action Reset;

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData data)
        {
            if (data.button == UnityEngine.EventSystems.PointerEventData.InputButton.Right)
            {
                Reset?.Invoke();
            }
        }
    }
}
