/*
 * Paged inventory grid that parents each equipment object under a slot; a slot counts as empty
 * when it has no child. AddEquip fills the first empty slot, scanning pages in order, and opens a
 * new page, reused from a hidden pool or instantiated from a prefab, when every page is full.
 * Removing equipment repacks the rest from the first slot onward and, a frame later, retires the
 * last page if it is empty. Global events keep the grid in step with equipment moving to and from
 * characters, and _onPageChanged refreshes the arrow buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Characters.Common;
using Commons.Tools;
using Core.ToolKits;
using Core.UI;
using Manager;
using UI.Components;
using UnityEngine;

namespace UI.Menu
{
    public class InventoryPopup : DynamicUI
    {
        /// <summary>
        /// Wraps one page's canvas group and its slots, collected in hierarchy order when Initial
        /// runs.
        /// </summary>
        public class InventoryPage
        {
            public CanvasGroup Page;
            public List<InventorySlot> SlotList;

            public InventoryPage Initial(CanvasGroup page)
            {
                SlotList = page.gameObject.GetComponentsInChildren<InventorySlot>().ToList();
                Page = page;
                return this;
            }

            public void Active(bool isActive)
            {
                Page.SetCanvasActive(isActive);
            }
        }

        /// <summary>
        /// Retired pages stay hidden here and are reused before any new page is instantiated.
        /// </summary>
        private readonly List<InventoryPage> _unusedPageList = new();
        private readonly List<InventoryPage> _pageList = new(1);
        private readonly List<Equipment> _equipList = new(15);

        private Callback _onPageChanged;
        [SerializeField] private CanvasGroup defaultPageCanvasGroup;
        [SerializeField] private CanvasGroup pagePrefab;
        [SerializeField] private GameObject content;
        [SerializeField] private CanvasGroup buttonNext;
        [SerializeField] private CanvasGroup buttonLast;

        private int _currentPage;
        /// <summary>
        /// Slot count of the default page, used for every page when repacking.
        /// </summary>
        private int _pageSlotCount;

        private void Start()
        {
            if (isShowing)
                root.SetCanvasActive(false);

            _pageList.Add(new InventoryPage().Initial(defaultPageCanvasGroup));
            _pageSlotCount = _pageList[0].SlotList.Count;
            _onPageChanged += UpdateArrowButtonState;

            OnHideStart += OnHide;

            // Equipment taken off a character returns here; equipment put on a character leaves.
            GlobalEvents.OnEquipRemovedFromCharacter += AddEquip;
            GlobalEvents.OnEquipAddedToCharacter += RemoveEquip;
        }

        private void OnDestroy()
        {
            _onPageChanged -= UpdateArrowButtonState;
            OnHideStart -= OnHide;
            GlobalEvents.OnEquipRemovedFromCharacter -= AddEquip;
            GlobalEvents.OnEquipAddedToCharacter -= RemoveEquip;
        }

        private static void OnHide()
        {
            // Closing the inventory also closes the equipment detail popup.
            GameManager.Instance.equipDetailPopup.PopupHide();
        }

        public void OnButtonNext()
        {
            if (_currentPage >= _pageList.Count - 1)
            {
                return;
            }

            _currentPage += 1;
            ShowPage(_currentPage);
        }

        public void OnButtonLast()
        {
            if (_currentPage <= 0)
            {
                return;
            }

            _currentPage -= 1;
            ShowPage(_currentPage);
        }

        public void AddEquip(Equipment equipment)
        {
            if (equipment == null)
            {
                Log.Error("Trying to add null equip");
                return;
            }

            // Example with 10 slots per page: ten items fill page 0, so the eleventh finds no
            // empty slot, and a second page is brought in, made current, and gives its first slot.
            var emptySlot = GetPageEmptySlot(out var findPage);
            if (emptySlot == null)
            {
                // The page being left is hidden before the new one becomes current.
                _pageList[_currentPage].Active(false);

                if (_unusedPageList.Count > 0)
                {
                    _pageList.Add(_unusedPageList[0]);
                    _unusedPageList[0].Active(true);
                    _unusedPageList.Remove(_unusedPageList[0]);

                    _currentPage = _pageList.Count - 1;
                    _onPageChanged();
                }
                else
                {
                    var newPage = Instantiate(pagePrefab, content.transform);
                    _pageList.Add(new InventoryPage().Initial(newPage));

                    _currentPage = _pageList.Count - 1;
                    _onPageChanged();
                }

                // The new last page is empty, and this overload also marks it current.
                emptySlot = GetPageEmptySlot(_pageList.Count - 1);
            }
            else
            {
                // Jumps to the page that had room, which may be earlier than the one shown.
                ShowPage(findPage);
            }

            equipment.SetState(EquipmentState.InInventory, emptySlot.transform);
            _equipList.Add(equipment);
        }

        public void RemoveEquip(Equipment equipment)
        {
            // Equipment this inventory does not hold is ignored.
            if (!_equipList.Contains(equipment)) return;
            _equipList.Remove(equipment);
            // Repacking happens at once; retiring an empty page waits a frame in
            // RemovePageCoroutine.
            OrganizeInventory();
            StartCoroutine(RemovePageCoroutine());
        }

        public void ResetInventory()
        {
            // Iterates over a copy because RemoveEquip changes _equipList.
            foreach (var equip in _equipList.ToList())
            {
                RemoveEquip(equip);
            }

            // Cancels the RemovePageCoroutine runs just started, so only the full reset acts on
            // the pages.
            StopAllCoroutines();
            StartCoroutine(ForceResetPages());
        }

        private IEnumerator ForceResetPages()
        {
            // 1幀後才會destroy completed equip，避免RemovePageCoroutine的整理失效把之前的 page 刪除
            yield return null;

            // Destroying a page also destroys any equipment still parented under its slots.
            while (_pageList.Count > 1)
            {
                var lastPage = _pageList[^1];
                _pageList.Remove(lastPage);
                Destroy(lastPage.Page.gameObject);
            }

            _currentPage = 0;
            ShowPage(_currentPage);

            foreach (var page in _unusedPageList)
            {
                Destroy(page.Page.gameObject);
            }

            _unusedPageList.Clear();

            // Page 0 is kept, so equipment left in its slots is destroyed one by one.
            foreach (var slot in _pageList[0].SlotList)
            {
                if (slot.transform.childCount > 0)
                {
                    Destroy(slot.transform.GetChild(0).gameObject);
                }
            }
        }

        private IEnumerator RemovePageCoroutine()
        {
            // Unity removes destroyed objects only at the end of the frame, so child counts are
            // read one frame later.
            yield return null;
            if (_pageList.Count <= 1) yield break;

            // After repacking, items fill the slots from the start, so an empty first slot means
            // the last page is empty. At most one page is retired per call.
            if (_pageList[^1].SlotList[0].transform.childCount == 0)
            {
                // If the retired page is on screen, the previous page is shown first.
                if (_currentPage == _pageList.Count - 1)
                {
                    _currentPage--;
                    ShowPage(_currentPage);
                }

                _pageList[^1].Active(false);
                _unusedPageList.Add(_pageList[^1]);
                _pageList.Remove(_pageList[^1]);
                _onPageChanged();
            }
        }

        private void OrganizeInventory()
        {
            var pageIndex = 0;
            var pageSlotIndex = 0;

            // Item k lands on page k / _pageSlotCount, slot k % _pageSlotCount; with 10 slots,
            // item 13 goes to page 1, slot 3.
            foreach (var equip in _equipList)
            {
                // Passing false keeps the item's local layout relative to its new slot.
                equip.transform.SetParent(_pageList[pageIndex].SlotList[pageSlotIndex].transform, false);

                pageSlotIndex++;
                if (pageSlotIndex > _pageSlotCount - 1)
                {
                    pageIndex++;
                    pageSlotIndex = 0;
                }
            }
        }

        private void ShowPage(int page)
        {
            _currentPage = page;

            for (int i = 0; i < _pageList.Count; i++)
            {
                _pageList[i].Active(i == page);
            }

            _onPageChanged?.Invoke();
        }

        private void ShowPage(InventoryPage page)
        {
            for (int i = 0; i < _pageList.Count; i++)
            {
                // Matched by reference; if page is not in _pageList, every page is hidden and
                // _currentPage stays as it was.
                if (_pageList[i] == page)
                {
                    page.Active(true);
                    _currentPage = i;
                    _onPageChanged?.Invoke();
                }
                else
                    _pageList[i].Active(false);
            }
        }

        private InventorySlot GetPageEmptySlot(out InventoryPage findPage)
        {
            foreach (var page in _pageList)
            {
                // FirstOrDefault gives null for a full page, which moves the scan on to the next
                // page.
                var slot = page.SlotList.FirstOrDefault(s => s.transform.childCount == 0);
                if (slot != null)
                {
                    findPage = page;
                    return slot;
                }
            }

            findPage = null;
            return null;
        }

        private InventorySlot GetPageEmptySlot(int page)
        {
            _currentPage = page;
            return _pageList[page].SlotList
                .FirstOrDefault(slot => slot.transform.childCount == 0);
        }

        private void UpdateArrowButtonState()
        {
            // With 3 pages, page 0 shows only Next and page 2 only Last. Only alpha changes;
            // OnButtonNext and OnButtonLast check the bounds themselves.
            buttonNext.alpha = _currentPage < _pageList.Count - 1 ? 1 : 0;
            buttonLast.alpha = _currentPage == 0 ? 0 : 1;
        }
    }
}
