/*
 * Runs one client's side of a two-player letter-card round in Unity. It builds a 64-entry deck,
 * deals nine cards to each hand with DOTween animations, and handles drawing from the deck or
 * discard pile, discarding, grouping cards and declaring. Whose turn it is lives in the
 * PlayerPrefs key currentPlayer, which is compared against playerName; changeCurrentPlayer flips
 * it and restarts the 30-second turn timers. Hand cards are found by name (playerCard0 upward), so
 * discards, drags and regroups rename them to match their slot and lay them out at x = -460 + 105
 * * slot. Local moves are reported through the Launcher component on launch, while the opp*
 * methods apply the other player's reported moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;

namespace card.io.veldebex
{
    public class mainGame : MonoBehaviour
    {
        /// <summary>
        /// Template image cloned for every dealt, drawn and discarded card; its position is the
        /// deck spot that new cards animate from.
        /// </summary>
        [SerializeField]
        private Image cardBack;
        [SerializeField]
        private GameObject playerCardCont, oppCardCont;
        [SerializeField]
        private Transform discardPile;
        [SerializeField]
        private Image opponentHand;
        [SerializeField]
        private Text levelText, roundText;
        [SerializeField]
        private Button lifeBtn, groupBtn;
        [SerializeField]
        private GameObject launch, lifeImg;
        [SerializeField]
        private Transform closedCardPile;
        /// <summary>
        /// One bar per group, addressed by the same index as allGroup, so each group i shows
        /// groupImg[i].
        /// </summary>
        [SerializeField]
        private GameObject[] groupImg;
        [SerializeField]
        private Image timerImg, oppTimerImg;
        [SerializeField]
        private GameObject scorePage;
        [SerializeField]
        private Button ioButton;
        [SerializeField]
        private GameObject wordObject;
        [SerializeField]
        private Text playerCoin, playerIo;
        [SerializeField]
        private Text oppCoin, oppIo;
        [SerializeField]
        private AudioSource cardShuffle, cardTake;

        /// <summary>
        /// Count of cards in the local hand and one past the highest playerCard slot name: 9
        /// between turns, 10 after a draw. Concatenating the float gives plain digits, e.g.
        /// "playerCard" + 3f is "playerCard3".
        /// </summary>
        public float playerCardNum, totalCardSelected;
        /// <summary>
        /// currentCardReceiver alternates 0 (player) and 1 (opponent) while dealing; discardNumber
        /// counts the discard pile and is the suffix of its top card, "discard" + discardNumber.
        /// </summary>
        private float oppCardNum, currentCardReceiver, discardNumber;
        /// <summary>
        /// Names of cards not yet drawn on this client: single letters or "special".
        /// </summary>
        private List<string> cardDeck = new List<string>();
        /// <summary>
        /// Card names in dealt order; changeCard reads slot i's face from index i, and pullFromDeck
        /// appends the drawn name.
        /// </summary>
        public List<string> playerLetter = new List<string>();
        public List<GameObject> selectedCard = new List<GameObject>();
        private Transform tempSpecialCard;

        /// <summary>
        /// Face of the card that opens the discard pile, taken from index 18 of the shared deal
        /// string.
        /// </summary>
        public string firstDiscard;
        public bool specialSelected;
        /// <summary>
        /// Kept as the text "true" or "false" because it is passed as a string to Launcher and to
        /// the score page; it says whether a life group is currently formed.
        /// </summary>
        private string lifeSetNew = "false";

        /// <summary>
        /// Stops ioClicked from declaring more than once per round; restartRound clears it.
        /// </summary>
        private bool ioClickedBool;
        public string ioClickPlayer;

        private List<GameObject> lifeCard = new List<GameObject>();
        /// <summary>
        /// Card groups in display order. createLife puts its group at index 0, and dropCard and
        /// breakGroup clear the life flag whenever the group at index 0 is dissolved.
        /// </summary>
        public List<List<GameObject>> allGroup = new List<List<GameObject>>();

        /// <summary>
        /// playerScorePos holds one group size per group as digits, playerScoreWord the declared
        /// hand's faces, and surrenderState the text "true" or "false".
        /// </summary>
        private string playerScoreWord = string.Empty, playerScorePos = string.Empty, surrenderState = "false";

        /// <summary>
        /// The card most recently drawn into slot 9; timerOver discards it when the turn runs out
        /// while holding ten cards.
        /// </summary>
        private GameObject lastPulledCard;

        // Start is called before the first frame update
        void Start()
        {
            // Level 3 is shown when no level has been stored yet.
            levelText.text = "Level " + PlayerPrefs.GetFloat("currentLevel", 3);

            setCardDeck();
            ioButton.interactable = false;
            // Storing 101 makes updatePoint take its even-score branch, where both sides show 51
            // coins.
            PlayerPrefs.SetFloat("points", 101);
        }

        // Update is called once per frame
        void Update()
        {
        }
        #region CardMethod
        public void createPlayerCard()
        {
            // Draws 19 random names without replacement. This matches the layout multiSetCard
            // reads: two hands of nine plus one opening discard.
            for (int cardRand = 0; cardRand < 19; cardRand++)
            {
                int randVal = UnityEngine.Random.Range(0, cardDeck.Count);
                playerLetter.Add(cardDeck[randVal]);
                // Removing by value drops the first equal entry, which is interchangeable with the
                // picked one because duplicate letters are the same string.
                cardDeck.Remove(cardDeck[randVal]);
            }
        }
        /// <summary>
        /// Expects at least 19 comma-separated names: player1 keeps indices 0–8, player2 keeps
        /// 9–17, and index 18 opens the discard pile. Only the player1 branch removes the parsed
        /// names from this client's cardDeck.
        /// </summary>
        public void multiSetCard(string bothHand)
        {
            playerLetter.Clear();
            playerCardNum = 0;
            List<string> cards = GetCardsFromString(bothHand);
            if (PlayerPrefs.GetString("playerName") == "player1")
            {
                for (int i = 0; i < 9; i++)
                {
                    playerLetter.Add(cards[i]);
                }
                for (int removeVal = 0; removeVal < cards.Count; removeVal++)
                {
                    cardDeck.Remove(cards[removeVal]);
                }
            }
            else
            {
                for (int i = 9; i < 18; i++)
                {
                    playerLetter.Add(cards[i]);
                }
            }
            firstDiscard = cards[18];
        }
        /// <summary>
        /// Returns the comma-separated tokens in order, with empty ones dropped, so "A,,B," gives
        /// ["A", "B"].
        /// </summary>
        private List<string> GetCardsFromString(string str)
        {
            List<string> cards = new List<string>();
            string[] splitStr = str.Split(new string[] {","}, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (var s in splitStr)
            {
                try
                {
                    cards.Add(s);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Value in string was not an int.");
                    Debug.LogException(ex);
                }
            }
            return cards;
        }
        public void dealCard()
        {
            surrenderState = "false";
            roundText.text = "Round " + PlayerPrefs.GetFloat("currentRound");
            // Starting with receiver 0, even passes go to the player and odd passes to the
            // opponent, so each side gets 9 and the receiver ends back at 0; restartRound resets
            // it between rounds.
            for (int i = 0; i < 18; i++)
            {
                GameObject cardView = Instantiate(cardBack).gameObject;
                cardView.SetActive(true);
                if (currentCardReceiver == 0)
                {
                    cardView.name = "playerCard" + playerCardNum;
                    cardView.transform.SetParent(playerCardCont.transform);
                    cardView.transform.localPosition = cardBack.transform.localPosition;
                    // The delay steps by 0.2 s per player card, so player card k starts at 0.2k.
                    cardView.transform.DOLocalMove(new Vector3(0f, -125f), 0.3f).SetDelay(0.2f * playerCardNum);
                    cardView.transform.DOScale(new Vector3(1f, 1f, 1f), 0.3f).SetDelay(0.2f * playerCardNum);
                    playerCardNum++;
                    currentCardReceiver = 1;
                }
                else
                {
                    cardView.name = "oppCard" + oppCardNum;
                    cardView.transform.SetParent(oppCardCont.transform);
                    cardView.transform.localPosition = cardBack.transform.localPosition;
                    // The delay also uses playerCardNum, which has already been incremented, so
                    // the opponent card dealt after player card k starts together with player card
                    // k+1.
                    cardView.transform.DOLocalMove(new Vector3(0f, 390f), 0.3f).SetDelay(0.2f * playerCardNum);
                    oppCardNum++;
                    currentCardReceiver = 0;
                }
                cardView.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                cardView.GetComponent<Image>().SetNativeSize();
            }

            // setCard flips the faces after its own wait; updatePoint fills in the coin counters
            // at once.
            StartCoroutine(setCard());
            updatePoint();
            cardShuffle.Play();
        }
        /// <summary>
        /// Waits 2 seconds for the dealing tweens, then turns each player card face up, places the
        /// opening discard and starts the turn timer.
        /// </summary>
        IEnumerator setCard()
        {
            yield return new WaitForSeconds(2f);
            for (int i = 0; i < playerCardNum; i++)
            {
                Debug.Log(playerLetter[i]);
                Transform tempCard = playerCardCont.transform.Find("playerCard" + i);
                // Slot i sits at x = -460 + 105i: slot 0 at -460, slot 8 at 380, slot 9 (a drawn
                // card) at 485.
                tempCard.DOLocalMoveX((-460 + (105 * i)), 0.3f, true);
                // A for-loop variable is shared by all iterations, so the callback needs this
                // per-pass copy; otherwise every callback would read the final i.
                int index = i;
                // Flip effect: the X scale shrinks to 0, changeCard swaps the sprite while the
                // card is edge-on, and the expand tween starts at 0.5 + 0.1i, exactly when the 0.2
                // s squash that began at 0.3 + 0.1i ends.
                tempCard.DOScale(new Vector3(0, 1.8f), 0.2f).OnComplete(() =>
                {
                changeCard(tempCard, index);
                }).SetDelay(0.3f + 0.1f * i);
                tempCard.DOScale(new Vector3(1, 1, 1), 0.2f).SetDelay(0.5f + (0.1f * i));
            }
            // On a fresh round discardNumber goes from 0 to 1, so the opening card is discard1.
            Image discardTemp = Instantiate(cardBack);
            discardNumber++;
            discardTemp.name = "discard" + discardNumber;
            discardTemp.sprite = Resources.Load<Sprite>("card/Card_" + firstDiscard);
            discardTemp.gameObject.SetActive(true);
            discardTemp.transform.position = cardBack.transform.position;
            discardTemp.transform.DOLocalMove(new Vector3(60f, 78f, 0), 0.3f);
            discardTemp.transform.SetParent(discardPile);
            discardTemp.transform.localScale = new Vector3(0.7f, 0.7f, 1);
            opponentHand.transform.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 0.5f).SetEase(Ease.OutBounce);

            yield return new WaitForSeconds(1f);
            // Starts the 30-second timer for whoever's turn it is.
            calculatePlayerTime();
        }
        void changeCard(Transform tempCard, int i)
        {
            tempCard.GetComponent<Image>().sprite = Resources.Load<Sprite>("card/Card_" + playerLetter[i]);
        }
        /// <summary>
        /// Appends 26 + 26 + 9 = 61 letter cards and 3 "special" cards, 64 in all. It does not
        /// clear the list first; restartRound clears it before calling this.
        /// </summary>
        public void setCardDeck()
        {
            string cardSet = "ABCDEFGHIJKLMNOPQRSTUVWXYZABCDEFGHIJKLMNOPQRSTUVWXYZAEHINORST";
            for (int i = 0; i < cardSet.Length; i++)
            {
                cardDeck.Add(cardSet[i] + string.Empty);
            }
            cardDeck.Add("special");
            cardDeck.Add("special");
            cardDeck.Add("special");
        }
        public void deselectAllCards()
        {
            // Acts only while holding ten cards, that is, after drawing and before discarding.
            if (playerCardNum == 10)
            {
                for (int i = 0; i < playerCardNum; i++)
                {
                    Transform card = playerCardCont.transform.Find("playerCard" + i);
                    card.DOLocalMoveY(-125, 0.2f);
                    Transform dropBtn = playerCardCont.transform.Find("playerCard" + i + "/dropBtn");
                    dropBtn.gameObject.SetActive(false);
                    Transform changeBtn = playerCardCont.transform.Find("playerCard" + i + "/changeBtn");
                    changeBtn.gameObject.SetActive(false);
                }
                totalCardSelected = 0;
                specialSelected = false;
            }
        }
        /// <summary>
        /// Lowers every card back to y = -125, hides its drop and change buttons and clears its
        /// cardMovement selection, then disables the group and life buttons.
        /// </summary>
        public void deselectAfterDrag()
        {
            for (int i = 0; i < playerCardNum; i++)
            {
                Transform card = playerCardCont.transform.Find("playerCard" + i);
                card.DOLocalMoveY(-125, 0.2f);
                Transform dropBtn = playerCardCont.transform.Find("playerCard" + i + "/dropBtn");
                dropBtn.gameObject.SetActive(false);
                Transform changeBtn = playerCardCont.transform.Find("playerCard" + i + "/changeBtn");
                changeBtn.gameObject.SetActive(false);
                card.GetComponent<cardMovement>().selected = false;
            }
            totalCardSelected = 0;
            specialSelected = false;
            groupBtn.interactable = false;
            lifeBtn.interactable = false;
        }
        /// <summary>
        /// Clears selection bookkeeping only; the cards are not moved back down.
        /// </summary>
        public void changeSelectStatus()
        {
            for (int i = 0; i < playerCardNum; i++)
            {
                Transform card = playerCardCont.transform.Find("playerCard" + i);
                card.GetComponent<cardMovement>().selected = false;
                totalCardSelected = 0;
            }
            selectedCard.Clear();
            totalCardSelected = 0;
        }
        /// <summary>
        /// Discards a hand card. Groups holding a card at or after the dropped slot are dissolved
        /// first, because the slots after it shift down by one. Losing group 0 also clears the
        /// life flag.
        /// </summary>
        public void dropCard(GameObject whichCard)
        {
            for(int j=0; j<allGroup.Count;j++){
                for (int i=0; i<allGroup[j].Count; i++)
                {
                    // Substring(10) strips the ten characters "playerCard", leaving the slot
                    // number; playerCard7 gives 7.
                    if (float.Parse(allGroup[j][i].name.Substring(10))>=float.Parse(whichCard.name.Substring(10)))
                    {
                        allGroup.Remove(allGroup[j]);
                        if (j == 0)
                        {
                            lifeSetNew = "false";
                        }
                        // The next group has moved into index j.
                        j--;
                        break;
                    }
                }
            }

            // Groups were dissolved above whatever the turn is; the card itself leaves the hand
            // only on the local player's turn.
            if (PlayerPrefs.GetString("currentPlayer")== PlayerPrefs.GetString("playerName"))
            {
                whichCard.transform.DOLocalMove(new Vector3(70f, 80f, 0), 0.3f);
                whichCard.transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.3f);
                Transform changeBtn = whichCard.transform.Find("changeBtn");
                changeBtn.gameObject.SetActive(false);
                Transform dropBtn = whichCard.transform.Find("dropBtn");
                dropBtn.gameObject.SetActive(false);
                discardNumber++;
                float droppedSlot = float.Parse(whichCard.name.Substring(10));
                // Example: dropping slot 4 from a ten-card hand renames cards 5–9 to 4–8 and moves
                // them to x = -40 … 380. Going upward means each Find looks up a name that has not
                // been reused yet.
                for (float a = droppedSlot + 1; a < (playerCardNum); a++)
                {
                    Transform laterCard = playerCardCont.transform.Find("playerCard" + a);
                    laterCard.name = "playerCard" + (a - 1);
                    laterCard.DOLocalMoveX(-460f + (105 * (a - 1)), 0.3f, true);
                }
                playerCardNum--;
                whichCard.name = "discard" + discardNumber;
                whichCard.transform.SetParent(discardPile);
                // Faces are sprites named "Card_X". An active specialMask marks a special card
                // that was given a letter, so it is reported as "Card_special".
                string droppedCard = whichCard.GetComponent<Image>().sprite.name;
                Transform specialMask = whichCard.transform.Find("specialMask");
                if (specialMask.gameObject.activeSelf)
                {
                    droppedCard = "Card_special";
                }
                launch.GetComponent<Launcher>().dropCardSender(droppedCard, PlayerPrefs.GetString("currentPlayer"));
                changeSelectStatus();
                // The discard is sent before the turn flips and changeCurrentPlayer restarts the
                // timers.
                changeCurrentPlayer();
            }
            if (allGroup.Count > 0)
            {
                // Re-lays the surviving groups so they stay at the left with their bars.
                resetGroup();
            }
            groupBtn.interactable = false;
            ioButton.interactable = false;
            cardTake.Play();
        }
        public void dropBySwipe()
        {
            // Discards only when exactly one card is selected and ten are held; any other swipe
            // just cancels the selection and snaps the cards back.
            if (selectedCard.Count == 1 && playerCardNum > 9)
            {
                Debug.Log("dropVilichu");
                Transform dropBtn = selectedCard[0].transform.Find("dropBtn");
                dropBtn.gameObject.SetActive(false);
                Transform changeBtn = selectedCard[0].transform.Find("changeBtn");
                changeBtn.gameObject.SetActive(false);
                dropCard(selectedCard[0]);
            }
            else
            {
                deselectAfterDrag();
                arrangeCard();
            }
        }
        public void oppDropCard(string spriteName)
        {
            // "noCard" is what timerOver sends when a turn expires without a draw; in that case
            // only the turn changes.
            if (spriteName != "noCard")
            {
                Image discard = Instantiate(cardBack);
                // The card starts near the opponent's hand at y = 420 and flies to the discard
                // spot (70, 80).
                discard.transform.localPosition = new Vector3(0f, 420f);
                discard.transform.DOScale(new Vector3(1f, 1f, 1f), 0.01f);
                discard.SetNativeSize();
                discard.gameObject.SetActive(true);
                discard.sprite = Resources.Load<Sprite>("card/" + spriteName);
                discard.transform.DOLocalMove(new Vector3(70f, 80f, 0), 0.5f);
                discard.transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.5f);

                discardNumber++;
                discard.name = "discard" + discardNumber;
                discard.transform.SetParent(discardPile);
                cardTake.Play();
            }
            changeCurrentPlayer();
        }

        public void pullDiscard()
        {
            // Takes the top discard, makes it slot 9 at x = 485 and tells Launcher the pull came
            // from the discard pile.
            if (PlayerPrefs.GetString("currentPlayer") == PlayerPrefs.GetString("playerName"))
            {
                Transform thisDiscard = discardPile.Find("discard" + discardNumber);
                playerCardNum++;
                discardNumber--;
                thisDiscard.name = "playerCard9";
                thisDiscard.GetComponent<Image>().SetNativeSize();
                thisDiscard.DOLocalMove(new Vector3(485, -125, 0), 0.3f, true);
                thisDiscard.DOScale(new Vector3(1f, 1f, 1f), 0.3f);
                thisDiscard.SetParent(playerCardCont.transform);
                launch.GetComponent<Launcher>().pullFromDiscard(PlayerPrefs.GetString("currentPlayer"));
                ioButton.interactable = true;
                // Remembered so timerOver can auto-discard this card.
                lastPulledCard = thisDiscard.gameObject;
                cardTake.Play();
            }

        }
        public void oppPullDiscard()
        {
            // With an empty pile, discardNumber becomes -1, so the next discard is named discard0.
            if (discardNumber > 0)
            {
                Transform discardTemp = discardPile.Find("discard" + discardNumber);
                discardNumber--;
                discardTemp.name = "oppCard9";
                discardTemp.DOLocalMove(new Vector3(0, 500, 0), 0.3f, true);
                discardTemp.DOScale(new Vector3(1f, 1f, 1f), 0.3f);
                discardTemp.SetParent(oppCardCont.transform);
                cardTake.Play();
            }
            else if (discardNumber == 0)
            {

                discardNumber = -1;
            }
        }
        public void changeCurrentPlayer()
        {
            // Any value other than "player1" switches to "player1".
            if (PlayerPrefs.GetString("currentPlayer") == "player1")
            {
                PlayerPrefs.SetString("currentPlayer", "player2");
            }
            else
            {
                PlayerPrefs.SetString("currentPlayer", "player1");
            }
            // Every turn change kills the old timer tweens and starts new ones for the new current
            // player.
            calculatePlayerTime();
        }
        public void pullFromDeck()
        {
            // Drawing needs both the local turn and exactly nine cards, which allows one draw per
            // turn.
            if (PlayerPrefs.GetString("currentPlayer") == PlayerPrefs.GetString("playerName") && playerCardNum == 9)
            {
                playerCardNum++;
                GameObject drawnCard = Instantiate(cardBack).gameObject;
                drawnCard.name = "playerCard9";
                drawnCard.transform.localPosition = cardBack.transform.localPosition;
                drawnCard.transform.DOScale(new Vector3(1f, 1f, 1f), 0.01f);
                drawnCard.GetComponent<Image>().SetNativeSize();
                drawnCard.SetActive(true);
                drawnCard.transform.position = cardBack.transform.position;
                drawnCard.transform.DOLocalMove(new Vector3(485, -125, 0), 0.3f, true);
                drawnCard.transform.DOScale(new Vector3(1f, 1f, 1f), 0.3f);
                drawnCard.transform.SetParent(playerCardCont.transform);
                lastPulledCard = drawnCard;
                // The picked name is sent to Launcher so the other client's oppPullFromDeck can
                // remove the same name from its copy of the deck.
                int randVal = UnityEngine.Random.Range(0, cardDeck.Count);
                playerLetter.Add(cardDeck[randVal]);
                drawnCard.GetComponent<Image>().sprite = Resources.Load<Sprite>("card/Card_" + cardDeck[randVal]);
                launch.GetComponent<Launcher>().pullFromDeck(cardDeck[randVal], PlayerPrefs.GetString("currentPlayer"));
                cardDeck.Remove(cardDeck[randVal]);
                ioButton.interactable = true;
                cardTake.Play();
            }

        }

        /// <summary>
        /// Shows only a card back for the opponent's draw and removes the reported name from
        /// cardDeck, keeping this client's deck in step.
        /// </summary>
        public void oppPullFromDeck(string cardName)
        {
            GameObject drawnCard = Instantiate(cardBack).gameObject;
            drawnCard.transform.localPosition = cardBack.transform.localPosition;
            drawnCard.transform.DOScale(new Vector3(1f, 1f, 1f), 0.01f);
            drawnCard.GetComponent<Image>().SetNativeSize();
            drawnCard.SetActive(true);
            drawnCard.transform.position = cardBack.transform.position;
            drawnCard.transform.DOLocalMove(new Vector3(0, 500, 0), 0.5f, true);
            drawnCard.transform.SetParent(oppCardCont.transform);
            cardDeck.Remove(cardName);
            for (int i = 0; i < cardDeck.Count; i++)
            {
                Debug.Log(cardDeck[i]);
            }
            cardTake.Play();
        }
        #endregion
        #region checkGroupLife
        public void checkLife()
        {
            // The level number doubles as the life size: at currentLevel 3 the life button enables
            // only with exactly three selected cards and no special card among them.
            if (totalCardSelected == PlayerPrefs.GetFloat("currentLevel") && !specialSelected)
            {
                lifeBtn.interactable = true;
            }
            else
            {
                lifeBtn.interactable = false;
            }
            // With more than one card selected, the change buttons are hidden on all of them.
            if (selectedCard.Count > 1)
            {
                for (int i = 0; i < selectedCard.Count; i++)
                {
                    Transform changeBtn = playerCardCont.transform.Find(selectedCard[i].name + "/changeBtn");
                    changeBtn.gameObject.SetActive(false);
                }
            }
        }
        public void checkGroup()
        {
            if (totalCardSelected >= 1)
            {
                groupBtn.interactable = true;
            }
        }
        /// <summary>
        /// Dissolves every group that holds a selected card, puts the selection at index 0 as the
        /// life group, then lays out grouped cards first (in group order) and ungrouped ones after
        /// them.
        /// </summary>
        public void createLife()
        {
            if (selectedCard.Count > 0)
            {
                for (int i = 0; i < groupImg.Length; i++)
                {
                    groupImg[i].SetActive(false);
                }
                for (int i = 0; i < selectedCard.Count; i++)
                {
                    for (int j = 0; j < allGroup.Count; j++)
                    {
                        if (allGroup[j].Contains(selectedCard[i]))
                        {
                            Debug.Log(allGroup[j][allGroup[j].IndexOf(selectedCard[i])].name + "groupCard" + i);
                            Debug.Log(selectedCard[i] + "this is life card");
                            allGroup.Remove(allGroup[j]);
                            break;
                        }
                    }
                }
                // This local list hides the lifeCard field, which is left unchanged.
                List<GameObject> lifeCard = new List<GameObject>();
                for (int i = 0; i < selectedCard.Count; i++)
                {
                    lifeCard.Add(selectedCard[i]);
                }
                allGroup.Insert(0, lifeCard);

                List<GameObject> allCards = new List<GameObject>();
                for(int j=0;j<allGroup.Count;j++){
                    for(int k=0;k<allGroup[j].Count;k++){
                        allCards.Add(allGroup[j][k]);
                    }
                }
                // Cards outside every group follow in their current slot order.
                for(int i=0;i<playerCardNum;i++){
                    Transform playerCard = playerCardCont.transform.Find("playerCard" + i);
                    bool isCardInside = false;
                    for(int j=0;j<allGroup.Count;j++){
                     if(allGroup[j].Contains(playerCard.gameObject)){
                         isCardInside = true;
                        }
                    }
                    if(!isCardInside){
                        allCards.Add(playerCard.gameObject);
                    }
                }
                // Example: a life of 3 and one group of 2 in a ten-card hand take slots 0–2 and
                // 3–4, and the rest take 5–9, each card renamed to its new slot.
                for (int i= 0; i < allCards.Count; i++) {
                    allCards[i].name = "playerCard" + i;
                    allCards[i].transform.DOLocalMove(new Vector3(-460f + (105 * i), -125f), 0.3f, true);
                }

                for (int i = 0; i < allGroup.Count; i++) {
                    // Each bar is stretched to 1.04 × the group size, e.g. 3.12 for three cards.
                    StartCoroutine(setGroupImg(groupImg[i],allGroup[i][0],1.04f * allGroup[i].Count));
                }

                changeSelectStatus();
                lifeSetNew = "true";
            }
        }
        int CompareListByName(GameObject i1, GameObject i2) {
            return i1.name.CompareTo(i2.name);
        }
        /// <summary>
        /// Like createLife, but the new group is appended at the end, so a life group already at
        /// index 0 stays there and lifeSetNew is untouched.
        /// </summary>
        public void createGroup()
        {
            if (selectedCard.Count > 0)
            {
                for (int i = 0; i < groupImg.Length; i++)
                {
                    groupImg[i].SetActive(false);
                }
                for (int i = 0; i < selectedCard.Count; i++)
                {
                    for (int j = 0; j < allGroup.Count; j++)
                    {
                        if (allGroup[j].Contains(selectedCard[i]))
                        {
                            allGroup.Remove(allGroup[j]);
                            break;
                        }
                    }
                }
                List<GameObject> groupCard = new List<GameObject>();
                for (int i = 0; i < selectedCard.Count; i++)
                {
                    groupCard.Add(selectedCard[i]);
                }
                allGroup.Add(groupCard);
                resetGroup();
                changeSelectStatus();
                specialSelected = false;
            }
        }

        /// <summary>
        /// Rebuilds the hand order from allGroup: group members first in group order, then
        /// ungrouped cards by slot. Each card is renamed to its new slot, moved to -460 + 105 *
        /// slot, and the bars are redrawn.
        /// </summary>
        private void resetGroup(){
            List<GameObject> allCards = new List<GameObject>();
            for (int j = 0; j < allGroup.Count; j++)
            {
                for (int k = 0; k < allGroup[j].Count; k++)
                {
                    allCards.Add(allGroup[j][k]);
                }
            }
            for (int i = 0; i < playerCardNum; i++)
            {
                Transform playerCard = playerCardCont.transform.Find("playerCard" + i);
                bool isCardInside = false;
                for (int j = 0; j < allGroup.Count; j++)
                {
                    if (allGroup[j].Contains(playerCard.gameObject))
                    {
                        isCardInside = true;
                    }
                }
                if (!isCardInside)
                {
                    allCards.Add(playerCard.gameObject);
                }
            }
            for (int i = 0; i < allCards.Count; i++)
            {
                allCards[i].name = "playerCard" + i;
                allCards[i].transform.DOLocalMove(new Vector3(-460f + (105 * i), -125f), 0.3f, true);
            }

            for (int i = 0; i < allGroup.Count; i++)
            {
                StartCoroutine(setGroupImg(groupImg[i], allGroup[i][0], 1.04f * allGroup[i].Count));
            }
        }
        /// <summary>
        /// Waits 0.4 s so the 0.3 s layout move has finished, then places the bar 52 units left of
        /// the group's first card at y = -205.5 and stretches it to scaleVal.
        /// </summary>
        IEnumerator setGroupImg(GameObject img, GameObject refImg, float scaleVal)
        {
            yield return new WaitForSeconds(0.4f);
            img.SetActive(true);
            img.transform.localPosition = new Vector3(refImg.transform.localPosition.x-52f, -205.5f);
            img.transform.DOScaleX(scaleVal, 0.2f);
        }

        /// <summary>
        /// startPosition is the slot the card was dragged from. The drop slot is the i whose span
        /// (-460 + 105(i-1), -460 + 105i] contains the card's x; e.g. x = -200 falls in (-250,
        /// -145], slot 3.
        /// </summary>
        public void setDragPosition(GameObject whichCard, float startPosition)
        {
            float endPos = startPosition;
            // Last sibling draws on top of the other cards.
            whichCard.transform.SetAsLastSibling();
            for (int i = 0; i < playerCardNum; i++)
            {
                if (whichCard.transform.localPosition.x > (-460 + (105 * (i - 1))))
                {
                    if (whichCard.transform.localPosition.x <= (-460 + (105 * i)))
                    {
                        // If no span matches (x left of -565 or right of the last slot), endPos
                        // stays at startPosition.
                        endPos = i;
                    }
                }
            }
            List<Transform> cardsInOrder = new List<Transform>();

            // A float counter so it compares directly with the float startPosition.
            for (float i = 0; i < playerCardNum; i++)
            {
                Transform playerCard = playerCardCont.transform.Find("playerCard" + i);
                if (i != startPosition)
                {
                    cardsInOrder.Add(playerCard);
                }
            }
            // The list holds n-1 cards and endPos is at most n-1, so the insert index is always in
            // range.
            cardsInOrder.Insert((int)endPos, whichCard.transform);
            for (int i = 0; i < cardsInOrder.Count; i++)
            {
                cardsInOrder[i].name = "playerCard" + i;
                // The dragged card keeps the position where it was dropped; only the others slide
                // to their new slots.
                if (cardsInOrder[i] != whichCard.transform)
                {
                    cardsInOrder[i].DOLocalMoveX(-460f + (105 * i), 0.3f, true);
                }
            }
        }
        /// <summary>
        /// Clears the selection and, after 0.5 s, snaps every card to its slot's x without
        /// renaming, then redraws the group bars.
        /// </summary>
        public void arrangeCard()
        {
            groupBtn.interactable = false;
            selectedCard.Clear();
            StartCoroutine(arrangeCardAfterDelay());
        }
        IEnumerator arrangeCardAfterDelay()
        {
            yield return new WaitForSeconds(0.5f);
            for (int i = 0; i < groupImg.Length; i++)
            {
                groupImg[i].SetActive(false);
            }
            for (float i =0; i < playerCardNum; i++)
            {
                Transform playerCard = playerCardCont.transform.Find("playerCard" + i);
                playerCard.DOLocalMoveX(-460f + (105 * i), 0.1f, true);
            }
            Debug.Log("arrangeCard");
            for (int i = 0; i < allGroup.Count; i++)
            {
                StartCoroutine(setGroupImg(groupImg[i], allGroup[i][0], 1.04f * allGroup[i].Count));
            }
        }

        public void breakLife()
        {
            // Only the life image and flag are cleared; allGroup keeps its groups.
            lifeImg.SetActive(false);
            lifeSetNew = "false";
        }
        /// <summary>
        /// Same removal pattern as dropCard, but the comparison is strict: a group survives when
        /// all of its cards sit at or before whichCard's slot.
        /// </summary>
        public void breakGroup(GameObject whichCard)
        {
            for (int j = 0; j < allGroup.Count; j++)
            {
                for (int i = 0; i < allGroup[j].Count; i++)
                {
                    if (float.Parse(allGroup[j][i].name.Substring(10)) > float.Parse(whichCard.name.Substring(10)))
                    {
                        allGroup.Remove(allGroup[j]);
                        if (j == 0)
                        {
                            lifeSetNew = "false";
                        }
                        // The next group has moved into index j.
                        j--;
                        break;
                    }
                }
            }
        }
        #endregion
        #region RandomMethods

        public void setSpecialCard(Transform whichCard)
        {
            Debug.Log(whichCard.GetComponent<Image>().sprite.name);
            // Remembered for changeSpecialCard, which gives this card a letter.
            tempSpecialCard = whichCard;
        }
        public void changeSpecialCard(Text alphabet)
        {
            // alphabet.text names the chosen letter; the card takes that letter's face, and the
            // overlay marks it so dropCard still reports it as special.
            tempSpecialCard.GetComponent<Image>().sprite = Resources.Load<Sprite>("card/Card_" + alphabet.text);
            tempSpecialCard.GetComponent<cardMovement>().showSpecialOverlay();
        }
        public void calculatePlayerTime()
        {
            // Killing without completing keeps the old OnComplete callbacks (timerOver and
            // oppTimerIsOver) from firing for a turn that is already over.
            DOTween.Kill("timer", complete: false);
            DOTween.Kill("timer1", complete: false);
            DOTween.Kill("timer2", complete: false);
            DOTween.Kill("oppTimer", complete: false);
            DOTween.Kill("oppTimer1", complete: false);
            DOTween.Kill("oppTimer2", complete: false);
            timerImg.fillAmount = 0f;
            timerImg.color = Color.green;
            oppTimerImg.fillAmount = 0f;
            oppTimerImg.color = Color.green;
            if (PlayerPrefs.GetString("currentPlayer") == PlayerPrefs.GetString("playerName"))
            {
                timerImg.color = Color.green;
                // The fill reaches full at 30 s and then calls timerOver; the colour tweens begin
                // yellow at 5 s and red at 10 s.
                timerImg.DOFillAmount(1f, 30f).SetEase(Ease.Linear).OnComplete(timerOver).SetId("timer");
                timerImg.DOColor(Color.yellow, 10f).SetEase(Ease.Linear).SetDelay(5f).SetId("timer1");
                timerImg.DOColor(Color.red, 10f).SetEase(Ease.Linear).SetDelay(10f).SetId("timer2");
            }
            else
            {
                oppTimerImg.color = Color.green;
                // On the opponent's turn the colour tweens start yellow at once and red at 10 s,
                // and Launcher is asked to check the active player straight away and again when
                // the fill ends.
                oppTimerImg.DOFillAmount(1f, 30f).SetEase(Ease.Linear).OnComplete(oppTimerIsOver).SetId("oppTimer");
                oppTimerImg.DOColor(Color.yellow, 10f).SetEase(Ease.Linear).SetId("oppTimer1");
                oppTimerImg.DOColor(Color.red, 10f).SetEase(Ease.Linear).SetDelay(10f).SetId("oppTimer2");
                launch.GetComponent<Launcher>().checkActivePlayer();
            }
        }
        void oppTimerIsOver()
        {
            launch.GetComponent<Launcher>().checkActivePlayer();
        }
        void timerOver()
        {
            // Holding ten cards means a draw was made, so that drawn card is discarded. Otherwise
            // "noCard" is sent and the turn simply passes.
            if (playerCardNum > 9)
            {
                dropCard(lastPulledCard);
            }
            else {
                launch.GetComponent<Launcher>().dropCardSender("noCard", PlayerPrefs.GetString("currentPlayer"));
                changeSelectStatus();
                changeCurrentPlayer();
            }
            launch.GetComponent<Launcher>().checkActivePlayer();
        }
        public void opponentLeft()
        {
            scorePage.GetComponent<scorePage>().opponentLeft();
        }
        /// <summary>
        /// Applies the opponent's declaration: flips the turn, records their surrender and life
        /// flags, sends this client's own hand through ioClicked(false), which does nothing if it
        /// already declared, then opens the score page.
        /// </summary>
        public void oppIoClick(string cardList, string cardPos, string surrender, string life)
        {
            List<string> cardWord = GetCardsFromString(cardList);
            changeCurrentPlayer();
            
            if(surrender=="true"){
                surrenderState = "true";
            }
            if(life=="false"){
                lifeSetNew = "false";
            }else{
                lifeSetNew = "true";
            }
            ioClicked(false);
            scorePage.SetActive(true);
            List<string> allCards = new List<string>();
            for (int i = 0; i < 9; i++)
            {
                Transform card = playerCardCont.transform.Find("playerCard" + i);
                // Substring(5) strips "Card_" from the sprite name, leaving the face.
                allCards.Add(card.GetComponent<Image>().sprite.name.Substring(5));
            }
            scorePage.GetComponent<scorePage>().getAllWordInfo(cardWord, cardPos, allCards, playerScorePos,surrender,lifeSetNew);
        }

        public void updateWhoClicked() {
            // Records the player who is not current as the one who declared.
            if(PlayerPrefs.GetString("currentPlayer")=="player1") {
                ioClickPlayer = "player2";
            }else {
                ioClickPlayer = "player1";
            }
        }
        //Other Methods
        public void restartRound()
        {
            // Resets every round counter, selection, group and declaration field, refills the deck
            // to 64, and destroys the cards on screen.
            playerCardNum = 0;
            totalCardSelected = 0;
            oppCardNum = 0;
            currentCardReceiver = 0;
            cardDeck.Clear();
            playerLetter.Clear();
            discardNumber = 0;
            selectedCard.Clear();
            lifeSetNew = "false";
            specialSelected = false;
            lifeCard.Clear();
            allGroup.Clear();
            ioClickedBool = false;
            playerScoreWord = string.Empty;
            playerScorePos = string.Empty;
            ioClickPlayer = string.Empty;
            setCardDeck();

            for (int i = 0; i < groupImg.Length; i++)
            {
                groupImg[i].SetActive(false);
            }
            foreach (Transform item in playerCardCont.transform)
            {
                // Only hand cards (names starting "play") are destroyed in the player container,
                // but every child of the opponent container and the discard pile is.
                if (item.gameObject.name.Substring(0, 4) == "play")
                {
                    Destroy(item.gameObject);
                }
            }
            foreach (Transform item in oppCardCont.transform)
            {
                Destroy(item.gameObject);
            }
            foreach (Transform item in discardPile)
            {
                Destroy(item.gameObject);
            }
            // Only player2's client asks Launcher to restart.
            if (PlayerPrefs.GetString("playerName") == "player2")
            {
                launch.GetComponent<Launcher>().restartLevel();
            }
        }
        public void ioClicked(bool showOrNot)
        {
            if (!ioClickedBool)
            {
                // Rebuilt on each declaration from the group sizes, e.g. groups of 4, 3 and 2 give
                // "432".
                playerScorePos = string.Empty;
                for (int j = 0; j < allGroup.Count; j++)
                {
                    playerScorePos += allGroup[j].Count + string.Empty;
                }
                if (showOrNot)
                {
                    // Shows the tenth card being laid off: it grows at the centre, then shrinks
                    // onto the discard spot while both piles pulse.
                    Transform discardPileCard = playerCardCont.transform.Find("playerCard9");
                    discardPileCard.DOScale(new Vector3(2.8f, 2.8f, 1f), 0.3f);
                    discardPileCard.DOLocalMove(new Vector3(0, 0), 0.3f);
                    discardPileCard.DOLocalMove(new Vector3(70f, 80f, 0), 0.15f).SetDelay(0.5f);
                    discardPileCard.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.15f).SetDelay(0.5f);
                    discardPile.DOScale(new Vector3(1.2f, 1.2f, 1f), 0.1f).SetDelay(0.65f).SetLoops(2, LoopType.Yoyo);
                    discardPileCard.DOScale(new Vector3(1.2f, 1.2f, 1f), 0.1f).SetDelay(0.65f).SetLoops(2, LoopType.Yoyo);
                    closedCardPile.DOScale(new Vector3(1.2f, 1.2f, 1f), 0.1f).SetDelay(0.65f).SetLoops(2, LoopType.Yoyo);
                }
                playerScoreWord = string.Empty;
                // Joins the first nine slots with trailing commas, e.g. "A,B,…,"; the receiving
                // GetCardsFromString drops the empty token after the last comma.
                for (int i = 0; i < 9; i++)
                {
                    Transform playerCard = playerCardCont.transform.Find("playerCard" + i);
                    playerScoreWord += playerCard.GetComponent<Image>().sprite.name.Substring(5) + ",";
                }
                Debug.Log(lifeSetNew+"ioClick");
                launch.GetComponent<Launcher>().ioClicked(playerScoreWord, playerScorePos, surrenderState, lifeSetNew);
                // Set before changeCurrentPlayer runs, so a repeated call during the turn change
                // sends nothing.
                ioClickedBool = true;
                changeCurrentPlayer();
            }
        }
        private void updatePoint()
        {
            // Sets the coin and io counters for both sides from the stored points.
            float currentPoint = PlayerPrefs.GetFloat("points");
            if (currentPoint == 101)
            {
                playerCoin.text = 51 + string.Empty;
                playerIo.text = 1 + string.Empty;
                oppCoin.text = 51 + string.Empty;
                oppIo.text = 1 + string.Empty;
            }
            else if (currentPoint < 50)
            {
                // e.g. 40 points gives the opponent 101 + (1 - 40) = 62.
                oppCoin.text = (101 + (1 - currentPoint)) + string.Empty;
                oppIo.text = 2 + string.Empty;
                playerCoin.text = currentPoint + string.Empty;
                playerIo.text = "0";
            }
            else if (currentPoint >= 50 && currentPoint <= 101)
            {
                // e.g. 80 points gives the opponent 101 + (101 - 80) = 122.
                oppCoin.text = (101 + (101 - currentPoint)) + string.Empty;
                oppIo.text = 1 + string.Empty;
                playerCoin.text = currentPoint + string.Empty;
                playerIo.text = 1 + string.Empty;
            }
            else if (currentPoint >= 102 && currentPoint < 152)
            {
                playerCoin.text = currentPoint + string.Empty;
                playerIo.text = 1 + string.Empty;
                // e.g. 120 points gives the opponent 101 - (120 - 101) = 82.
                oppCoin.text = (101 - (currentPoint - 101)) + string.Empty;
                oppIo.text = 1 + string.Empty;
            }
            else if (currentPoint > 151)
            {
                playerCoin.text = currentPoint + string.Empty;
                playerIo.text = 2 + string.Empty;
                oppCoin.text = (101 - (currentPoint - 101)) + string.Empty;
                oppIo.text = "0";
            }
        }
        public void surrenderGame(){
            // The surrender flag travels with the declaration, and the local player is recorded as
            // the one who declared.
            surrenderState = "true";
            ioClickPlayer = PlayerPrefs.GetString("playerName");
            ioClicked(false);
        }
        #endregion
    }
}
