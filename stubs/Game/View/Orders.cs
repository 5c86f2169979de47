// Stand-in for the game: the orders popup, its slots, the orders HUD and button, the reputation bar.
using System.Collections.Generic;
using System.Linq;
using Eremite.Model.Orders;
using Eremite.Services;
using Eremite.View.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace Eremite.View.HUD
{
    // Lights up while any order is unseen.
    public partial class OrdersPopupButton : MonoBehaviour
    {
        public bool animating;

        private void Update()
        {
            SelfUpdate();
        }

        private void SelfUpdate()
        {
            if (animating != Serviceable.GameServices.OrdersService.IsAnyOrderUnseen()) UpdateAnimator();
        }

        private void UpdateAnimator()
        {
            animating = Serviceable.GameServices.OrdersService.IsAnyOrderUnseen();
        }

        private void UpdateView()
        {
            UpdateAnimator();
        }
    }
}

namespace Eremite.View.HUD.Orders
{
    public partial class ReputationBar : MonoBehaviour
    {
        private Slider positiveFill;

        private void Update()
        {
            positiveFill.value = Serviceable.ReputationService.Reputation / Serviceable.ReputationService.GetReputationToWin();
        }
    }

    public partial class OrdersPopup : Popup
    {
        private List<OrderSlot> slots = new List<OrderSlot>();
        private RectTransform content;
        private GridLayout layout;

        public void Show(bool instant)
        {
            SetUpSlots();
            Show();
        }

        private void SetUpSlots()
        {
            List<OrderState> orders = Serviceable.GameServices.OrdersService.Orders;
            for (int i = 0; i < slots.Count; i++)
            {
                if (i < orders.Count) slots[i].SetUp(this, orders[i]);
                else slots[i].gameObject.SetActive(false);
            }
            layout.Rebuild(slots);
        }
    }

    // Shows one order: the active view once picked, the pick view before.
    public partial class OrderSlot : MonoBehaviour
    {
        private OrderActiveSlot active;
        private OrderToPickSlot toPick;
        private OrdersPopup popup;
        private OrderState order;

        public void SetUp(OrdersPopup popup, OrderState order)
        {
            this.popup = popup;
            this.order = order;
            order.seen |= order.started;
            gameObject.SetActive(true);
            active.gameObject.SetActive(order.picked);
            toPick.gameObject.SetActive(!order.picked);
            if (order.picked) active.Show(order);
            else toPick.Show(order);
        }
    }

    public partial class OrderActiveSlot : MonoBehaviour
    {
        private Button completeButton;
        private Toggle trackToggle;
        private OrderState state;

        public void Show(OrderState state)
        {
            this.state = state;
            trackToggle.SetIsOnWithoutNotify(state.tracked);
            completeButton.gameObject.SetActive(!state.completed);
        }

        public void Complete()
        {
            Serviceable.GameServices.OrdersService.CompleteOrder(state);
        }

        public void SwitchTracking(bool shouldTrack)
        {
            Serviceable.GameServices.OrdersService.SwitchOrderTracking(state, shouldTrack);
        }
    }

    public partial class OrderToPickSlot : MonoBehaviour
    {
        private OrderState state;
        private OrderPickPopup pickPopup;

        public void Show(OrderState state)
        {
            this.state = state;
        }

        private bool IsLocked()
        {
            return !state.started;
        }

        // A single choice is taken at once; several open the pick popup.
        public void OnClick()
        {
            if (IsLocked()) return;
            if (state.picks.Count == 1) pickPopup.PickFirst(state);
            else pickPopup.Show(state);
        }
    }

    // Opened by name with one argument, so it has no other Show.
    public partial class OrderPickPopup : MonoBehaviour
    {
        private OrderState order;

        public void Show(OrderState order)
        {
            this.order = order;
            gameObject.SetActive(true);
        }

        public void PickFirst(OrderState order)
        {
            Serviceable.GameServices.OrdersService.OrderPicked(order, order.picks[0]);
        }

        public void Pick(OrderPickState pick)
        {
            Serviceable.GameServices.OrdersService.OrderPicked(order, pick);
            gameObject.SetActive(false);
        }
    }

    public partial class SimpleOrdersPopupButton : MonoBehaviour
    {
        private Button button;
    }

    // Keeps the orders it was given and shows the tracked ones with each objective's progress.
    public partial class OrdersHUD : MonoBehaviour
    {
        private List<OrderState> orders = new List<OrderState>();
        public List<OrderState> tracked = new List<OrderState>();
        public List<string> progress = new List<string>();

        private void UpdateSlots()
        {
            SetUpSlots(Serviceable.GameServices.OrdersService.Orders);
        }

        private void SetUpSlots(List<OrderState> orders)
        {
            this.orders = orders;
        }

        private void Update()
        {
            tracked = orders.Where(o => o.picked && o.tracked && !o.completed).ToList();
            progress = tracked.Select(o => string.Join(", ", Serviceable.Settings.orders.First(m => m.Name == o.model).GetLogics(o.setIndex)
                .Select((logic, i) => logic.GetAmountText(o.objectives[i])))).ToList();
        }
    }
}
