/*
 * Opens manager-card chests. BuyBox and OpenBoxEventReward fill managerCards by random draw or
 * fixed pack. Apply then hands each card to the Manager, fills the result slots, swaps the Shop
 * popup for the Gacha popup and runs the OpenChest animation. RandomCard and the pack methods
 * clear the list first, so each opening shows only its own cards. CloseGachaPopup undoes the
 * camera and popup changes and returns to either the event reward view or the shop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class Gacha : MonoBehaviour
{
    /// <summary>
    /// UI references for one result slot; slot i shows managerCards[i].
    /// </summary>
    [System.Serializable]
    public struct Properties
    {
        public Text cardCount;

        public Text cardLevel;
        public Text cardProcess;

        public RectTransform rect;

        public Image managerAvatar;

        public GameObject gachaItem;
        public GameObject levelUp;
    }

    /// <summary>
    /// Pool of skills to draw from; PackCard1 takes the first five and PackCard2 the rest from
    /// index five on.
    /// </summary>
    [SerializeField] private Skill[] skills;

    [SerializeField] private int smallBoxPrice;
    [SerializeField] private int smallBoxMaxCard;
    [SerializeField] private int smallBoxSameCard;

    [SerializeField] private int mediumBoxPrice;
    [SerializeField] private int mediumBoxMaxCard;
    [SerializeField] private int mediumBoxSameCard;

    [SerializeField] private FlyCam flyCam;
    [SerializeField] private Graphic graphic;
    [SerializeField] private Setting setting;
    [SerializeField] private PopupShow popupShow;

    [SerializeField] private Animation openCard;
    [SerializeField] private Animation cameraEffect;
    [SerializeField] private Animator chestAnimator;
    [SerializeField] private SkeletonAnimator chest;
    [SerializeField] private GameObject closeButton;
    [SerializeField] private GameObject shineEffect;
    [SerializeField] private GameObject eventReward;

    [SerializeField] private Properties[] properties;

    private WaitForSeconds waitingOneSecond = new WaitForSeconds(1.0f);
    private WaitForSeconds waitingHalfSecond = new WaitForSeconds(0.5f);

    /// <summary>
    /// Holds the cards of the current opening only.
    /// </summary>
    private List<ManagerCard> managerCards = new List<ManagerCard>();

    public void OpenBoxEventReward()
    {
        // Gives a small box's draw without charging super cash.
        RandomCard(smallBoxMaxCard, smallBoxSameCard);
        chest.skeleton.SetSkin("Chest_01");
        chest.skeleton.SetToSetupPose();
        Apply();
    }

    public void BuyBox(int index)
    {
        switch (index)
        {
            case 0:
                // The balance is checked before the confirm dialog, but deducted only inside its
                // callback.
                if (Controller.instance.GetSuperCash < smallBoxPrice)
                {
                    Notify.instance.ShowNotification("Not enough cash.");
                    Sound.instance.Play("Notification");
                }
                else
                {
                    Confirm.instance.ShowConfirm(() =>
                    {
                        Controller.instance.SetSuperCash(-smallBoxPrice);
                        RandomCard(smallBoxMaxCard, smallBoxSameCard);


                        Tracking.instance.SuperCashUseBuyBox(smallBoxPrice, "boxRandom5Card");

                        chest.skeleton.SetSkin("Chest_01");
                        chest.skeleton.SetToSetupPose();

                        Apply();
                        // bougthChest is set only for the two purchased boxes, not for the event
                        // reward or the packs.
                        popupShow.bougthChest = true;
                    },
                    "Do you want to buy manager chest for <color=#5CEC1FFF>" + smallBoxPrice.ToString() + "</color> super cash?");
                }
                break;
            case 1:
                if (Controller.instance.GetSuperCash < mediumBoxPrice)
                {
                    Notify.instance.ShowNotification("Not enough cash.");
                    Sound.instance.Play("Notification");
                }
                else
                {
                    Confirm.instance.ShowConfirm(() =>
                    {
                        Controller.instance.SetSuperCash(-mediumBoxPrice);
                        RandomCard(mediumBoxMaxCard, mediumBoxSameCard);
                        Tracking.instance.SuperCashUseBuyBox(mediumBoxPrice, "boxRandom25Card");


                        chest.skeleton.SetSkin("Chest_02");
                        chest.skeleton.SetToSetupPose();
                        Apply();
                        popupShow.bougthChest = true;
                    },
                    "Do you want to buy manager chest for <color=#5CEC1FFF>" + mediumBoxPrice.ToString() + "</color> super cash?");
                }
                break;
            case 2:
                // Fixed packs, with no price check or charge in this method.
                PackCard1();
                chest.skeleton.SetSkin("Chest_02");
                chest.skeleton.SetToSetupPose();
                Apply();
                break;
            case 3:
                PackCard2();
                chest.skeleton.SetSkin("Chest_02");
                chest.skeleton.SetToSetupPose();
                Apply();
                break;
        }
    }

    private void Apply()
    {
        for (int i = 0; i < managerCards.Count; i++)
        {
            // Cards go to the Manager before CardItemDisplay so that it reads the updated owned
            // level and counts.
            Manager.instance.AddManagerCard(managerCards[i]);
        }

        CardItemDisplay();

        graphic.ShowPopup(false, Graphic.Dialog.Shop);
        graphic.ShowPopup(true, Graphic.Dialog.Gacha);

        // The camera turns perspective for the chest sequence; CloseGachaPopup restores
        // orthographic.
        Camera.main.orthographic = false;

        StartCoroutine(OpenChest());
    }

    /// <summary>
    /// Timeline: zoom in at 0.5 s, chest trigger at 1 s, zoom out at 1.5 s, cards at 2 s, and the
    /// reward sound and close button at 3 s.
    /// </summary>
    private IEnumerator OpenChest()
    {
        yield return waitingHalfSecond;
        cameraEffect.PlayQueued("Chest Zoom In");

        yield return waitingHalfSecond;
        chestAnimator.SetTrigger("Active");

        yield return waitingHalfSecond;
        cameraEffect.PlayQueued("Chest Zoom Out");

        yield return waitingHalfSecond;
        OpenCard();

        yield return waitingOneSecond;
        Sound.instance.Play("Card Reward");
        closeButton.SetActive(true);
    }

    private void OpenCard()
    {
        shineEffect.SetActive(true);

        Sound.instance.Play("Card Deal");
        openCard.gameObject.SetActive(true);
        openCard.PlayQueued("Open Card");
    }

    private void CardItemDisplay()
    {
        ManagerCard ownedCard = null;
        for (int i = 0; i < properties.Length; i++)
        {
            // Slots past the number of drawn cards are hidden.
            if (i < managerCards.Count)
            {
                // The count label shows how many copies this opening added.
                properties[i].cardCount.text = "+" + managerCards[i].addCard.ToString();

                ownedCard = Manager.instance.Cards.Find(target => target.skill == managerCards[i].skill);

                // max is the card count the config lists for the owned card's next level.
                int max = System.Array.Find(setting.superManagerConfig.superManagerCard,
                                            target => target.level == ownedCard.level + 1).cards;

                properties[i].cardLevel.text = "Level " + ownedCard.level.ToString();
                // The level-up badge shows when the owned card's addCard exceeds its leftCard and
                // it is below maxLevel.
                properties[i].levelUp.SetActive(ownedCard.addCard > ownedCard.leftCard && ownedCard.level < setting.superManagerConfig.maxLevel);

                // At maxLevel the bar is full and labelled Max instead of showing a count.
                if (ownedCard.level == setting.superManagerConfig.maxLevel)
                {
                    properties[i].cardProcess.text = "Max";
                    properties[i].rect.sizeDelta = new Vector2(100, 28);
                }
                else
                {
                    properties[i].cardProcess.text = ownedCard.leftCard.ToString() + "/" + max.ToString();

                    // Bar width runs from 0 to 100: 5 of 20 cards gives 25, clamped up to 28; zero
                    // stays at width 0 rather than the 28 minimum.
                    float percent = 100 * (ownedCard.leftCard / (float)max);
                    if (percent == 0)
                    {
                        properties[i].rect.sizeDelta = new Vector2(0, 28);
                    }
                    else
                    {
                        properties[i].rect.sizeDelta = new Vector2(Mathf.Clamp(percent, 28, 100), 28);
                    }
                }


                properties[i].managerAvatar.sprite = Manager.instance.GetManagerAvatar(managerCards[i].skill);
                properties[i].managerAvatar.SetNativeSize();

                properties[i].gachaItem.SetActive(true);
            }
            else
            {
                properties[i].gachaItem.SetActive(false);
            }
        }
    }

    public void CloseGachaPopup()
    {
        Camera.main.orthographic = true;
        closeButton.SetActive(false);
        shineEffect.SetActive(false);
        chestAnimator.SetTrigger("Deactive");
        openCard.gameObject.SetActive(false);
        graphic.ShowPopup(false, Graphic.Dialog.Gacha);

        // When the event reward view is open, it regains focus with camera drag off; otherwise the
        // shop reopens.
        if (eventReward.activeInHierarchy)
        {
            graphic.PopupIsShow = true;
            flyCam.CanDrag = false;
        }
        else
        {
            graphic.ShowPopup(true, Graphic.Dialog.Shop);
        }
    }

    private void RandomCard(int total, int same)
    {
        ManagerCard card = null;
        Skill skill = Skill.WalkingSpeed;

        managerCards.Clear();
        // With same above zero, one random skill first gets same cards at once.
        if (same > 0)
        {
            skill = skills[Random.Range(0, skills.Length)];

            card = new ManagerCard();
            card.position = GetPositionBySkill(skill);
            card.addCard = card.leftCard = same;
            card.skill = skill;
            card.level = 0;

            managerCards.Add(card);
        }
        // The rest are drawn one at a time: a skill already in the list gains one addCard and one
        // leftCard, while a new skill makes a level 0 card with one.
        for (int i = 0; i < total - same; i++)
        {
            // Once nine distinct skills are listed, a draw that would add a new one is repeated
            // until it hits an existing skill, capping distinct cards at nine.
            do
            {
                skill = skills[Random.Range(0, skills.Length)];

                card = managerCards.Find(target => target.skill == skill);
            }
            while (card == null && managerCards.Count == 9);

            if (card == null)
            {
                card = new ManagerCard();
                card.position = GetPositionBySkill(skill);
                card.addCard = card.leftCard = 1;
                card.skill = skill;
                card.level = 0;

                managerCards.Add(card);
            }
            else
            {
                card.addCard += 1;
                card.leftCard += 1;
            }
        }
    }

    private void PackCard1()
    {
        ManagerCard card = null;
        managerCards.Clear();

        // Ten copies each of the first five skills, at level 0.
        for (int i = 0; i < 5; i++)
        {
            card = new ManagerCard();
            card.position = GetPositionBySkill(skills[i]);
            card.addCard = card.leftCard = 10;
            card.skill = skills[i];
            card.level = 0;

            managerCards.Add(card);

        }
    }

    private void PackCard2()
    {
        ManagerCard card = null;
        managerCards.Clear();



        // Ten copies each of every skill from index five to the end.
        for (int i = 5; i < skills.Length; i++)
        {
            card = new ManagerCard();
            card.position = GetPositionBySkill(skills[i]);
            card.addCard = card.leftCard = 10;
            card.skill = skills[i];
            card.level = 0;

            managerCards.Add(card);


        }
    }

    //Đưa vào bài thầy nào trả về vị trí thợ đấy
    private Position GetPositionBySkill(Skill skill)
    {
        // Two skills map to Warehouse and two to Elevator; every other skill falls through to
        // MineShaft.
        if (skill == Skill.WalkingSpeedAndLoadingSpeed ||
            skill == Skill.InstantCashToWarehousePerSeconds)
        {
            return Position.Warehouse;
        }
        else if (skill == Skill.MovementSpeedAndLoadingSpeed ||
                 skill == Skill.InstantCashToElevatorPerSeconds)
        {
            return Position.Elevator;
        }
        else
        {
            return Position.MineShaft;
        }
    }
}
