/*
 * Handles taps and horizontal drags on one card image and keeps the selection state of the
 * parent's mainGame in step. A card's name decides its role: names beginning "player" are hand
 * cards that toggle between raised (local y -105) and lowered (-125), and names beginning
 * "discard" pull from the discard pile. A drag sets the dragged flag, and the tap that ends the
 * drag calls finishDrag, which clears every selection and lets mainGame rearrange the hand. Names
 * shorter than six characters make Substring throw in selectCard.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace card.io.veldebex
{
    public class cardMovement : MonoBehaviour
    {
        [SerializeField] private GameObject prnt;
        [SerializeField] private Button dropBtn;
        [SerializeField] private Button changeBtn;
        public Image specialOverlay;
        
        /// <summary>
        /// True while this hand card is raised and listed in mainGame.selectedCard.
        /// </summary>
        public bool selected = false;

        private Vector3 offset;
        /// <summary>
        /// Set by OnDrag once the card has really moved, and cleared by the next selectCard, which
        /// ends the drag instead of toggling selection.
        /// </summary>
        private bool dragged = false;

        /// <summary>
        /// Slot number read from the object name in OnDrag and handed to mainGame.setDragPosition.
        /// </summary>
        private float startPosition;
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public void selectCard()
        {
            if (dragged==false)
            {
                // Deselect undoes each step of selecting: count, list entry, position, special
                // flag and buttons.
                if (selected == true && this.gameObject.name.Substring(0,6)=="player") // it means its needed to be deselected
                {
                    
                    this.dropBtn.gameObject.SetActive(false);
                    
                    prnt.GetComponent<mainGame>().totalCardSelected--;
                    this.transform.DOLocalMoveY(-125, 0.2f, true);
                    prnt.GetComponent<mainGame>().selectedCard.Remove(this.gameObject);
                    if(this.GetComponent<Image>().sprite.name == "Card_special"||this.specialOverlay.gameObject.activeSelf==true)
                    {
                        prnt.GetComponent<mainGame>().specialSelected = false;
                    }
                
                    prnt.GetComponent<mainGame>().checkLife();
                    this.changeBtn.gameObject.SetActive(false);
                    selected = false;
                }
                else if(this.gameObject.name.Substring(0,6)=="player")
                {
                    // The drop button appears only when the hand holds more than nine cards, e.g.
                    // 10.
                    if (prnt.GetComponent<mainGame>().playerCardNum>9)
                    {
                
                        this.dropBtn.gameObject.SetActive(true);
                    }

                    // A card counts as special when its sprite is "Card_special" or its overlay is
                    // showing.
                    if (this.GetComponent<Image>().sprite.name == "Card_special"||this.specialOverlay.gameObject.activeSelf)
                    {
                        this.changeBtn.gameObject.SetActive(true);
                        prnt.GetComponent<mainGame>().specialSelected = true;
                    }
                    prnt.GetComponent<mainGame>().totalCardSelected++;
                    prnt.GetComponent<mainGame>().selectedCard.Add(this.gameObject);
                    this.transform.DOLocalMoveY(-105, 0.2f, true);
                
                    prnt.GetComponent<mainGame>().checkLife();
                    prnt.GetComponent<mainGame>().checkGroup();
                    selected = true;
                }
                else if (this.gameObject.name.Substring(0,7)=="discard"&&this.prnt.GetComponent<mainGame>().playerCardNum <= 9)
                {
                    this.prnt.GetComponent<mainGame>().pullDiscard();
                }  
            }else
            {
                // This tap ends a drag, so the card is not selected or deselected.
                dragged = false;
                prnt.GetComponent<mainGame>().specialSelected = false;
                finishDrag();
            }
           
            
        }
        public void deSelectCard()
        {
            selected = false;
        }

        public void startDrag()
        {
            // Only the mouse's x goes into the screen point, so the stored offset keeps the card's
            // vertical and depth position during the drag.
            offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, 0, 0));
        }

        public void OnDrag ()
        {
            // The name from index 10 on must parse as a number, e.g. a 10-character prefix
            // followed by "4" gives 4; any other name makes float.Parse throw.
            startPosition=float.Parse(base.name.Substring(10));
            prnt.GetComponent<mainGame>().breakGroup(this.gameObject);


            var pos = new Vector3(Input.mousePosition.x, 0, 0);
            float distanceMoved = Vector3.Distance(gameObject.transform.position, Camera.main.ScreenToWorldPoint(pos));
            Debug.Log((distanceMoved-100)*1000-50);
            // Movements under 5 world units leave the card in place and do not count as a drag.
            if (distanceMoved>=5)
            {
            var curPos = Camera.main.ScreenToWorldPoint(pos) + offset;
            transform.position = curPos;
            prnt.GetComponent<mainGame>().setDragPosition(this.gameObject,startPosition);
            dragged = true;
            }
        }

        public void finishDrag () {
            // Clears the selection of every card, not only this one, before mainGame rearranges
            // the hand.
            prnt.GetComponent<mainGame>().totalCardSelected=0;
            this.transform.DOLocalMoveY(-125, 0.2f, true);
            prnt.GetComponent<mainGame>().selectedCard.Clear();
            dragged = false;
            selected = false;
            prnt.GetComponent<mainGame>().deselectAfterDrag();
           
            prnt.GetComponent<mainGame>().arrangeCard();
        }

        public void onPointerExit()
        {
        }

        public void showSpecialOverlay()
        {
            specialOverlay.gameObject.SetActive(true);
        }

        public void hideChangeBtn()
        {
            this.changeBtn.gameObject.SetActive(false);
        }
        
    }
}
