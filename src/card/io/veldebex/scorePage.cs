/*
 * Runs the end-of-round results panel: it shows both hands, checks each grouped word against a
 * dictionary web service, marks groups as valid or invalid, scores the leftover cards and stores
 * the outcome in PlayerPrefs. OnEnable resets the per-round lists and starts a 30-second
 * countdown. getAllWordInfo then splits each hand into words from a string of digit group lengths
 * and starts one fetchWord coroutine per word. The reply that brings the reply count up to the
 * number of words calls setBothCard, which draws the groups, works out points, may end the game
 * and then posts the score. The fetched meanings stay in the shared words component for
 * getMeaning.
 */
namespace card.io.veldebex {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.UI;
    using UnityEngine.SceneManagement;
    using Facebook.Unity;
    using System.Linq;

    /// <summary>
    /// The same instance is reused every round by enabling and disabling its GameObject, which is
    /// why all per-round state is reset in OnEnable and not in Start.
    /// </summary>
    public class scorePage : MonoBehaviour {
        [SerializeField]
        Text levelText;
        [SerializeField]
        Text roundText;

        [SerializeField]
        GameObject allWord;
        [SerializeField]
        Text nextRound;

        [SerializeField]
        GameObject pointPage, matchPrnt, coinPop;

        [SerializeField]
        Text coinText, winLoseText;

        [SerializeField]
        GameObject winnerPop, server;

        [SerializeField]
        Button meaningBtn;

        [SerializeField]
        GameObject meaningPop;

        /// <summary>
        /// Counts dictionary replies, failed ones too; compared against wordsToFetch.Count to detect
        /// that every lookup has come back.
        /// </summary>
        float totalFetchedWords;
        /// <summary>
        /// OnEnable touches slots 0 to 8 of playerCard and oppCard, so each needs at least nine
        /// images. groupImg and oppGroupImg are used as pairs by index, and oppGroupImg is looped
        /// with groupImg's count, so it must be at least as long.
        /// </summary>
        public List<Image> playerCard = new List<Image>(), oppCard = new List<Image>(), groupImg = new List<Image>(), oppGroupImg = new List<Image>();
        /// <summary>
        /// Counts down in whole seconds from 30 and is reset in OnEnable.
        /// </summary>
        float roundTime = 30f;
        /// <summary>
        /// Card names are taken from sprite names with the first five characters cut, which removes
        /// the "Card_" prefix used when the sprite was loaded: "Card_Q" gives "Q". These names are
        /// the keys calculatePoints looks up in wordPt.
        /// </summary>
        List<string> playerUnusedCard = new List<string>();
        List<string> oppUnusedCard = new List<string>();
        /// <summary>
        /// Holds one word per group, the player's groups first and then the opponent's. Its Count
        /// is the number of dictionary replies to wait for before scoring.
        /// </summary>
        List<string> wordsToFetch = new List<string>();
        [SerializeField]
        string dictionaryUrl = "https://dictionary.example/dictionary/web/v1/dictionary/find-word";

        [SerializeField]
        GameObject prnt;

        // Start is called before the first frame update
        void Start() {

        }

        // Update is called once per frame
        void Update() {
        }

        /// <summary>
        /// getAllWordInfo and setBothCard append to these lists and the reply counter, so they must
        /// be cleared here before the round's words arrive.
        /// </summary>
        void OnEnable() {
            wordsToFetch.Clear();
            oppUnusedCard.Clear();
            playerUnusedCard.Clear();
            roundTime = 30f;
            totalFetchedWords = 0f;
            // The countdown runs in real time, so a paused Time.timeScale does not stop it.
            StartCoroutine(updateRoundTime());
            // Nine slots per side: the masks that marked unused cards last round are hidden again.
            for (int i = 0; i < 9; i++) {
                var oppMask = oppCard[i].transform.Find("specialMask");
                oppMask.gameObject.SetActive(false);
                var playerMask = playerCard[i].transform.Find("specialMask");
                playerMask.gameObject.SetActive(false);
            }
            coinPop.SetActive(false);
            StartCoroutine(setRestart());

            for (int i = 0; i < groupImg.Count; i++) {
                groupImg[i].gameObject.SetActive(false);
                oppGroupImg[i].gameObject.SetActive(false);
            }

            // The round counter is stored as a string, so it goes through float.Parse. The key
            // must already hold a number string.
            float roundPlayedVal = float.Parse(PlayerPrefs.GetString("roundPlayed"));
            roundPlayedVal++;
            PlayerPrefs.SetString("roundPlayed", roundPlayedVal + string.Empty);

            // The label shows the current round, and the stored value is then moved on to the next
            // round.
            levelText.text = "Level " + PlayerPrefs.GetFloat("currentLevel");
            roundText.text = "Round " + PlayerPrefs.GetFloat("currentRound");
            float currentRound = PlayerPrefs.GetFloat("currentRound");
            currentRound++;
            PlayerPrefs.SetFloat("currentRound", currentRound);


            // The ad is requested here and shown by updateRoundTime when the countdown reaches
            // zero.
            server.GetComponent<serverManager>().RequestInterstitial();
            meaningPop.SetActive(false);
            // The previous round's meaning buttons are named after its found words.
            foreach (Transform child in transform) {
                // Destroy is deferred to the end of the frame, so removing children while
                // enumerating the transform does not disturb the loop.
                if (allWord.GetComponent<words>().CheckWord(child.name)) {
                    Destroy(child.gameObject);
                }
            }
        }

        void OnDisable() {
            // Pushes the stored counters and achievement progress to the server each time the
            // panel closes.
            server.GetComponent<serverManager>().setCollectables();
        }

        /// <summary>
        /// Ticks once per real second and restarts itself as a new coroutine instead of looping.
        /// Starting from 30, the thirtieth tick brings roundTime to 0. The panel is then hidden,
        /// which also stops this component's coroutines, and the next deal and the ad follow.
        /// </summary>
        IEnumerator updateRoundTime() {
            yield return new WaitForSecondsRealtime(1f);

            roundTime--;
            if (roundTime <= 0f) {
                gameObject.SetActive(false);
                prnt.GetComponent<mainGame>().dealCard();
                server.GetComponent<serverManager>().showInter();
            }
            else {
                nextRound.text = "Next Round Starts in " + roundTime + "s";
                StartCoroutine(updateRoundTime());
            }
        }

        /// <summary>
        /// Waits five scaled seconds, unlike the real-time countdown. Only the client whose stored
        /// playerName is "player2" triggers the restart, and only while no game-result popup is
        /// showing.
        /// </summary>
        IEnumerator setRestart() {
            yield return new WaitForSeconds(5f);
            if (PlayerPrefs.GetString("playerName") == "player2" && !winnerPop.activeSelf) {
                prnt.GetComponent<mainGame>().restartRound();
            }
        }

        /// <summary>
        /// pos and cardPos are strings of one digit per group, each giving that group's card count,
        /// so a group can have 0 to 9 cards. With pos "342" and nine entries in myword, the groups
        /// are slots 0-2, 3-6 and 7-8, and each word is its entries joined together. The digits
        /// must not add up to more than the list holds.
        /// </summary>
        public void getAllWordInfo(List<string> cardList, string cardPos, List<string> myword, string pos, string surrender, string life) {
            int playerStart = 0;
            for (int i = 0; i < pos.Length; i++) {
                string playerWord = string.Empty;
                if (i == 0) {
                    for (int j = 0; j < int.Parse(pos[0] + string.Empty); j++) {
                        playerWord += myword[j];
                    }
                }
                else {
                    // playerStart accumulates the lengths of earlier groups, so it is the index of
                    // this group's first card.
                    playerStart += int.Parse(pos[i - 1] + string.Empty);
                    for (int j = playerStart; j < (playerStart + int.Parse(pos[i] + string.Empty)); j++) {
                        playerWord += myword[j];
                    }
                }
                wordsToFetch.Add(playerWord);
            }


            int oppStart = 0;
            for (int i = 0; i < cardPos.Length; i++) {
                string oppWord = string.Empty;
                if (i == 0) {
                    for (int j = 0; j < int.Parse(cardPos[0] + string.Empty); j++) {
                        oppWord += cardList[j];
                    }
                }
                else {
                    oppStart += int.Parse(cardPos[i - 1] + string.Empty);
                    for (int j = oppStart; j < (oppStart + int.Parse(cardPos[i] + string.Empty)); j++) {
                        oppWord += cardList[j];
                    }
                }
                wordsToFetch.Add(oppWord);
            }
            // The shared dictionaries are cleared before any lookup starts, so they hold only this
            // round's meanings when getMeaning reads them.
            allWord.GetComponent<words>().fetchedWords.Clear();
            allWord.GetComponent<words>().fetchedWordType.Clear();
            // All lookups run at once and may finish in any order. Scoring waits for the reply
            // count, not for any particular word.
            for (int i = 0; i < wordsToFetch.Count; i++) {
                StartCoroutine(fetchWord(wordsToFetch[i], cardList, cardPos, myword, pos, surrender, life));
            }

            // With no groups on either side, no reply would ever arrive to start scoring, so it
            // runs straight away.
            if(wordsToFetch.Count == 0) {
                setBothCard(cardList, cardPos, myword, pos, surrender, life);
            }
        }


        /// <summary>
        /// Reads the reply by splitting strings, not by parsing JSON. For a body containing
        /// "\"statusCode\":200,", the text after the marker begins "200,", and splitting on commas
        /// gives "200". Each split expects its marker to be present in the reply.
        /// </summary>
        IEnumerator fetchWord(string word, List<string> cardList, string cardPos, List<string> myword, string pos, string surrender, string life) {
            string URL = dictionaryUrl + "?word=" + Uri.EscapeDataString(word);

            Debug.Log(URL);

            // The word travels in the query string. The form body is only the literal text "POST".
            UnityWebRequest request = UnityWebRequest.Post(URL, "POST");
            request.SetRequestHeader("api-key", "YOUR_API_KEY");

            yield return request.SendWebRequest();

            totalFetchedWords++;

            if (request.error == null) {
                Debug.Log("WWW Ok!: " + request.downloadHandler.text);
                // request succeed.
                string tempVal = request.downloadHandler.text;
                string[] toCheck = tempVal.Split(new string[] { "\"statusCode\":" }, StringSplitOptions.RemoveEmptyEntries);
                string[] dicChk = toCheck[1].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                string statCode = dicChk[0];



                // A description is stored only when the status is 200 and the offensive flag reads
                // "0". Otherwise the word gets no entry in fetchedWords or fetchedWordType.
                if (statCode == "200") {
                    string[] offensive = tempVal.Split(new string[] { "\"word_offenssive\":\"" }, StringSplitOptions.RemoveEmptyEntries);
                    string[] offVal = offensive[1].Split(new string[] { "\",\"" }, StringSplitOptions.RemoveEmptyEntries);

                    if (offVal[0] == "0") {

                        string[] dictVal = tempVal.Split(new string[] { "\"word_description\":\"" }, StringSplitOptions.RemoveEmptyEntries);
                        // A string field is read up to the next "\",\"" sequence, so it must be a
                        // quoted value followed by another field.
                        string[] dVal = dictVal[1].Split(new string[] { "\",\"" }, StringSplitOptions.RemoveEmptyEntries);

                        // Indexed, so a word that comes twice in one round (both players forming
                        // it, or two groups alike) overwrites rather than throws.
                        allWord.GetComponent<words>().fetchedWords[word] = dVal[0];

                        string[] wordTp = tempVal.Split(new string[] { "\"word_type\":\"" }, StringSplitOptions.RemoveEmptyEntries);
                        string[] tVal = wordTp[1].Split(new string[] { "\",\"" }, StringSplitOptions.RemoveEmptyEntries);
                        // The "Type" suffix matches the key getMeaning builds from the button
                        // name.
                        allWord.GetComponent<words>().fetchedWordType[word + "Type"] = tVal[0];
                    }
                }


            }
            else {
                Debug.Log("WWW Error: " + request.error);
            }
            // The body has already been copied into tempVal, so the request can be released before
            // scoring.
            request.Dispose();

            // The count rises for every reply, found, not found or failed, so the last reply
            // starts scoring; a word whose lookup failed counts as not found.
            if (wordsToFetch.Count <= totalFetchedWords) {
                Debug.Log("Got all val");
                setBothCard(cardList, cardPos, myword, pos, surrender, life);
            }
        }

        /// <summary>
        /// Recomputes the same groups from pos and cardPos as getAllWordInfo, but this time to draw
        /// them. A group's centre x is -451 plus 115 per card slot. A group starting at slot 3 with
        /// 4 cards has its centre at 3 + 2 - 0.5 = 4.5 slots, giving -451 + 4.5 × 115 = 66.5. A
        /// single card at slot 0 sits at -451.
        /// </summary>
        public void setBothCard(List<string> cardList, string cardPos, List<string> myword, string pos, string surrender, string life) {
            Debug.Log(life + "life");
            for (int i = 0; i < myword.Count; i++) {
                playerCard[i].sprite = Resources.Load<Sprite>("card/Card_" + myword[i]);
            }

            // playerGrouped totals the cards inside groups. playerGroupIndex picks the next bar
            // image and goes up once per group, so groupImg needs at least as many entries as
            // there are groups.
            int playerGrouped = 0, playerStart = 0, playerGroupIndex = 0;
            for (int i = 0; i < pos.Length; i++) {
                float tempStartPos = 0f, tempEndPos = 0f;
                playerGrouped += int.Parse(pos[i] + string.Empty);
                string playerWord = string.Empty;
                if (i == 0) {
                    tempStartPos = 0f;
                    tempEndPos = float.Parse(pos[0] + string.Empty);
                    for (int j = 0; j < int.Parse(pos[0] + string.Empty); j++) {
                        playerWord += myword[j];
                    }
                }
                else {
                    playerStart += int.Parse(pos[i - 1] + string.Empty);
                    for (int j = playerStart; j < (playerStart + int.Parse(pos[i] + string.Empty)); j++) {
                        playerWord += myword[j];
                    }
                    tempStartPos = playerStart;
                    tempEndPos = playerStart + float.Parse(pos[i] + string.Empty);
                }
                float refVal = -451f + (tempStartPos + ((tempEndPos - tempStartPos) / 2) - (1f / 2f)) * 115f;
                if (allWord.GetComponent<words>().CheckWord(playerWord)) {

                    // The button is named after the word so that getMeaning can look up its
                    // meaning and the next OnEnable can destroy it.
                    Transform tempMean = Instantiate(meaningBtn.transform, transform);
                    tempMean.name = playerWord;
                    tempMean.localPosition = new Vector2(refVal, meaningBtn.transform.localPosition.y);
                    tempMean.gameObject.SetActive(true);

                    groupImg[playerGroupIndex].transform.DOLocalMoveX(refVal, 0.3f);
                    // The scale waits 0.3 s, the length of the move, so the bar slides into place
                    // first and then widens to the group's card count.
                    groupImg[playerGroupIndex].transform.DOScaleX((tempEndPos - tempStartPos), 0.3f).SetDelay(0.3f);
                    groupImg[playerGroupIndex].color = Color.green;

                    groupImg[playerGroupIndex].gameObject.SetActive(true);
                    playerGroupIndex++;
                }
                else {
                    // For a rejected group, every card in it is masked and added to the unused
                    // list, so its points count against the player.
                    if (i == 0) {
                        for (int j = 0; j < int.Parse(pos[0] + string.Empty); j++) {
                            var tempChild = playerCard[j].transform.Find("specialMask");
                            playerUnusedCard.Add(playerCard[j].sprite.name.Substring(5));
                            tempChild.gameObject.SetActive(true);
                        }
                    }
                    else {
                        for (int j = playerStart; j < (playerStart + int.Parse(pos[i] + string.Empty)); j++) {
                            var tempChild = playerCard[j].transform.Find("specialMask");
                            playerUnusedCard.Add(playerCard[j].sprite.name.Substring(5));
                            tempChild.gameObject.SetActive(true);
                        }
                    }
                    groupImg[playerGroupIndex].transform.DOLocalMoveX(refVal, 0.3f);
                    groupImg[playerGroupIndex].transform.DOScaleX((tempEndPos - tempStartPos), 0.3f).SetDelay(0.3f);
                    groupImg[playerGroupIndex].color = Color.red;
                    groupImg[playerGroupIndex].gameObject.SetActive(true);
                    playerGroupIndex++;
                }
            }

            // Cards after the last group are also unused. With pos "34", playerGrouped is 7, so
            // slots 7 and 8 are masked and scored.
            for (int i = playerGrouped; i < 9; i++) {
                var tempChild = playerCard[i].transform.Find("specialMask");
                playerUnusedCard.Add(playerCard[i].sprite.name.Substring(5));
                tempChild.gameObject.SetActive(true);
            }

            for (int i = 0; i < cardList.Count; i++) {
                oppCard[i].sprite = Resources.Load<Sprite>("card/Card_" + cardList[i]);
            }

            int oppGrouped = 0, oppStart = 0, oppGroupIndex = 0;
            for (int i = 0; i < cardPos.Length; i++) {
                float tempStartPos = 0f, tempEndPos = 0f;
                oppGrouped += int.Parse(cardPos[i] + string.Empty);
                string oppWord = string.Empty;
                if (i == 0) {
                    tempStartPos = 0f;
                    tempEndPos = float.Parse(cardPos[0] + string.Empty);
                    for (int j = 0; j < int.Parse(cardPos[0] + string.Empty); j++) {
                        oppWord += cardList[j];
                    }
                }
                else {
                    oppStart += int.Parse(cardPos[i - 1] + string.Empty);
                    for (int j = oppStart; j < (oppStart + int.Parse(cardPos[i] + string.Empty)); j++) {
                        oppWord += cardList[j];
                    }
                    tempStartPos = oppStart;
                    tempEndPos = oppStart + float.Parse(cardPos[i] + string.Empty);
                }
                float refVal = -451f + (tempStartPos + ((tempEndPos - tempStartPos) / 2) - (1f / 2f)) * 115f;
                if (allWord.GetComponent<words>().CheckWord(oppWord)) {

                    Transform tempMean = Instantiate(meaningBtn.transform, transform);
                    tempMean.name = oppWord;
                    // Opponent meaning buttons sit at a fixed y of 212, while the player's use the
                    // template button's own y.
                    tempMean.localPosition = new Vector2(refVal, 212f);
                    tempMean.gameObject.SetActive(true);

                    oppGroupImg[oppGroupIndex].transform.DOLocalMoveX(refVal, 0.3f);
                    oppGroupImg[oppGroupIndex].transform.DOScaleX((tempEndPos - tempStartPos), 0.3f).SetDelay(0.3f);
                    oppGroupImg[oppGroupIndex].color = Color.green;
                    oppGroupImg[oppGroupIndex].gameObject.SetActive(true);
                    oppGroupIndex++;
                }
                else {
                    if (i == 0) {
                        for (int j = 0; j < int.Parse(cardPos[0] + string.Empty); j++) {
                            var tempChild = oppCard[j].transform.Find("specialMask");
                            tempChild.gameObject.SetActive(true);
                            oppUnusedCard.Add(oppCard[j].sprite.name.Substring(5));
                        }
                    }
                    else {
                        for (int j = oppStart; j < (oppStart + int.Parse(cardPos[i] + string.Empty)); j++) {
                            var tempChild = oppCard[j].transform.Find("specialMask");
                            tempChild.gameObject.SetActive(true);
                            oppUnusedCard.Add(oppCard[j].sprite.name.Substring(5));
                        }
                    }
                    oppGroupImg[oppGroupIndex].transform.DOLocalMoveX(refVal, 0.3f);
                    oppGroupImg[oppGroupIndex].transform.DOScaleX((tempEndPos - tempStartPos), 0.3f).SetDelay(0.3f);
                    oppGroupImg[oppGroupIndex].color = Color.red;
                    oppGroupImg[oppGroupIndex].gameObject.SetActive(true);
                    oppGroupIndex++;
                }
            }

            for (int i = oppGrouped; i < 9; i++) {
                var tempChild = oppCard[i].transform.Find("specialMask");
                tempChild.gameObject.SetActive(true);
                oppUnusedCard.Add(oppCard[i].sprite.name.Substring(5));
            }

            for (int i = 0; i < oppUnusedCard.Count; i++) {
                Debug.Log(oppUnusedCard[i] + "oppUnused");
            }
            //setting points
            float playerPt = calculatePoints(playerUnusedCard);
            Debug.Log(playerPt + "playerPts");
            float oppPt = calculatePoints(oppUnusedCard);
            Debug.Log(oppPt + "oppPts");

            Debug.Log(prnt.GetComponent<mainGame>().ioClickPlayer + "<>" + PlayerPrefs.GetString("playerName"));
            // The outcome depends on whether the local player is ioClickPlayer. For that player,
            // the cases in order are: surrender loses 20, life "false" loses 100, no unused points
            // wins the opponent's unused total, and anything else loses 50. For example, the
            // opponent leaving 12 points' worth of cards gives +12. The other client gets the
            // mirror: +20, +100, minus its own unused total, or +50.
            if (prnt.GetComponent<mainGame>().ioClickPlayer == PlayerPrefs.GetString("playerName")) {
                if (surrender == "true") {
                    playerPt -= 20f;
                    float playerPoints = PlayerPrefs.GetFloat("points");
                    playerPoints -= 20f;
                    openCoinPop(20f, "lose");
                    PlayerPrefs.SetFloat("points", playerPoints);
                }
                else if (life == "false") {
                    playerPt -= 100f;
                    float playerPoints = PlayerPrefs.GetFloat("points");
                    playerPoints -= 100f;
                    openCoinPop(100f, "lose");
                    PlayerPrefs.SetFloat("points", playerPoints);
                }
                else if (playerPt == 0) {
                    playerPt += oppPt;
                    openCoinPop(oppPt, "win");
                    Debug.Log("1");
                    PlayerPrefs.SetFloat("points", PlayerPrefs.GetFloat("points") + oppPt);
                }
                else {
                    playerPt -= 50f;
                    Debug.Log("2");
                    float playerPoints = PlayerPrefs.GetFloat("points");
                    playerPoints -= 50f;
                    openCoinPop(50f, "lose");
                    PlayerPrefs.SetFloat("points", playerPoints);
                }
            }
            else {
                if (surrender == "true") {
                    playerPt += 20f;
                    openCoinPop(20f, "win");
                    PlayerPrefs.SetFloat("points", PlayerPrefs.GetFloat("points") + 20f);
                }
                else if (life == "false") {
                    playerPt += 100f;
                    float playerPoints = PlayerPrefs.GetFloat("points");
                    playerPoints += 100f;
                    openCoinPop(100f, "win");
                    PlayerPrefs.SetFloat("points", playerPoints);
                }
                else if (oppPt == 0) {
                    Debug.Log("3");
                    openCoinPop(playerPt, "lose");
                    PlayerPrefs.SetFloat("points", PlayerPrefs.GetFloat("points") - playerPt);
                }
                else if (oppPt > 0) {
                    playerPt += 50f;
                    openCoinPop(50f, "win");
                    Debug.Log("4");
                    PlayerPrefs.SetFloat("points", PlayerPrefs.GetFloat("points") + 50f);
                }
            }

            // Goes through the float's text to get an int, which works only while points holds a
            // whole number. For example, 150 gives "150".
            int points = int.Parse(PlayerPrefs.GetFloat("points") + string.Empty);
            Debug.Log(points);
            // Zero or fewer points ends the game as played but not won. Reaching 202 ends it as
            // won.
            if (points <= 0) {
                Debug.Log("i am here");
                winnerPop.SetActive(true);

                float gamePlayedVal = float.Parse(PlayerPrefs.GetString("gamePlayed"));
                gamePlayedVal++;
                PlayerPrefs.SetString("gamePlayed", gamePlayedVal + string.Empty);

            }
            else if (PlayerPrefs.GetFloat("points") >= 202f) {
                winnerPop.SetActive(true);
                float gamePlayedVal = float.Parse(PlayerPrefs.GetString("gamePlayed"));
                gamePlayedVal++;
                PlayerPrefs.SetString("gamePlayed", gamePlayedVal + string.Empty);

                float gameWonVal = float.Parse(PlayerPrefs.GetString("gameWon"));
                gameWonVal++;
                PlayerPrefs.SetString("gameWon", gameWonVal + string.Empty);

                // The level is compared as text, and a whole float such as 3 prints as "3". Levels
                // 3 to 9 map to achievement slots 0 to 6, so level 5 updates slot 2.
                if(PlayerPrefs.GetFloat("currentLevel") + string.Empty == "3") {
                    updateAchievement(0, 1f); //won game 
                }
                else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "4") {
                    updateAchievement(1, 1f); //won game 
                }
                else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "5") {
                    updateAchievement(2, 1f); //won game 
                }
                else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "6") {
                    updateAchievement(3, 1f); //won game 
                }
                else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "7") {
                    updateAchievement(4, 1f); //won game 
                }
                else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "8") {
                    updateAchievement(5, 1f); //won game 
                }
                else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "9") {
                    updateAchievement(6, 1f); //won game 
                }
            }

            // The score is posted after every round's scoring, whether or not the game ended.
            StartCoroutine(setScore());
        }

        /// <summary>
        /// Opponent leaving counts as a win: points are set to the 202 win threshold and won
        /// statistics are updated as for a normal win. A game already decided (winnerPop
        /// showing) is not counted again.
        /// </summary>
        public void opponentLeft() {
            if (winnerPop.activeSelf) {
                return;
            }
            // Setting 202 makes the stored points match the threshold setBothCard uses for a won
            // game.
            PlayerPrefs.SetFloat("points", 202f);
            winnerPop.SetActive(true);

            float gamePlayedVal = float.Parse(PlayerPrefs.GetString("gamePlayed"));
            gamePlayedVal++;
            PlayerPrefs.SetString("gamePlayed", gamePlayedVal + string.Empty);
            float gameWonVal = float.Parse(PlayerPrefs.GetString("gameWon"));
            gameWonVal++;
            PlayerPrefs.SetString("gameWon", gameWonVal + string.Empty);

            if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "3") {
                updateAchievement(0, 1f); //won game 
            }
            else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "4") {
                updateAchievement(1, 1f); //won game 
            }
            else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "5") {
                updateAchievement(2, 1f); //won game 
            }
            else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "6") {
                updateAchievement(3, 1f); //won game 
            }
            else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "7") {
                updateAchievement(4, 1f); //won game 
            }
            else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "8") {
                updateAchievement(5, 1f); //won game 
            }
            else if (PlayerPrefs.GetFloat("currentLevel") + string.Empty == "9") {
                updateAchievement(6, 1f); //won game 
            }
        }

        /// <summary>
        /// The button's name is the word it was created for. That name must be a key in both
        /// dictionaries, which holds only for words whose lookup returned status 200 with a
        /// non-offensive flag. A Dictionary indexer throws when the key is absent.
        /// </summary>
        public void getMeaning(GameObject wordBtn) {
            meaningPop.SetActive(true);
            string meaning = allWord.GetComponent<words>().fetchedWords[wordBtn.name];
            string wordType = allWord.GetComponent<words>().fetchedWordType[wordBtn.name + "Type"];
            meaningPop.GetComponent<meaningPop>().setWord(wordBtn.name, wordType, meaning);
        }

        /// <summary>
        /// Increments roundWon only when the result is a win.
        /// </summary>
        private void openCoinPop(float val, string winOrLose) {
            coinPop.SetActive(true);

            // The counter is stored as a string, so the key must already hold a number string.
            float roundWonVal = float.Parse(PlayerPrefs.GetString("roundWon"));
            if (winOrLose == "win") {
                roundWonVal++;
            }
            PlayerPrefs.SetString("roundWon", roundWonVal + string.Empty);

            if (winOrLose == "win") {
                winLoseText.text = "You Win";
                coinText.text = "+" + val;
            }
            else {
                winLoseText.text = "You Lost";
                coinText.text = "-" + val;
            }
        }

        /// <summary>
        /// The start slot is read as a number from the eleventh character of refImg's name. The bar
        /// is placed at -500 plus 113 per slot, so slot 2 gives x = -274, at y -170. It becomes
        /// visible after 0.4 s and widens to scaleVal.
        /// </summary>
        IEnumerator setGroupImg(GameObject img, GameObject refImg, float scaleVal) {
            yield return new WaitForSeconds(0.4f);
            img.SetActive(true);
            float startPos = float.Parse(refImg.name.Substring(10));
            img.transform.localPosition = new Vector3(-500f + startPos * 113f, (-130f - 40f));
            img.transform.DOScaleX(scaleVal, 0.2f);
        }

        /// <summary>
        /// Every entry must be a key in wordPt. An empty list gives 0.
        /// </summary>
        public float calculatePoints(List<string> ptCard) {
            float tempPt = 0f;
            for (int i = 0; i < ptCard.Count; i++) {
                tempPt += allWord.GetComponent<words>().wordPt[ptCard[i]];
            }

            return tempPt;
        }

        /// <summary>
        /// Sends the player's id and current points. The reply is only logged, and nothing in this
        /// class waits for it.
        /// </summary>
        IEnumerator setScore() {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("id", PlayerPrefs.GetString("fb_id"));
            parameters.Add("score", PlayerPrefs.GetFloat("points") + string.Empty);
            var URL = createUrl("getplayer-rank", parameters);
            Debug.Log(URL);

            UnityWebRequest request = UnityWebRequest.Post(URL, "POST");
            request.SetRequestHeader("api-key", "YOUR_API_KEY");

            yield return request.SendWebRequest();

            if (request.error == null) {
                Debug.Log("WWW Ok!: " + request.downloadHandler.text);
                // request succeed.
            }
            else {
                Debug.Log("WWW Error: " + request.error);
            }
            request.Dispose();
        }

        /// <summary>
        /// Keys and values are both escaped, and a null value becomes an empty string. With id "7"
        /// and score "150", the URL ends in "getplayer-rank?id=7&amp;score=150".
        /// </summary>
        private string createUrl(string urlEnd, Dictionary<string, string> val)
        {
            string URL = server.GetComponent<serverManager>().baseUrl + urlEnd + "?";
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> pair in val) {
                pairs.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty));
            }

            URL += string.Join("&", pairs.ToArray());

            return URL;
        }

        /// <summary>
        /// The "achievement" entry is a comma-separated list that must have at least ten numbers.
        /// Slot id is raised by increment. Slots 7, 8 and 9 are raised to the stored "score"
        /// whenever they are below it, so they keep the highest score seen. The list is then joined
        /// back in the same order and pushed to the server.
        /// </summary>
        void updateAchievement(int id, float increment) {
            string[] entries = PlayerPrefs.GetString("achievement").Split(new string[] { "," }, StringSplitOptions.None);
            List<string> progress = new List<string>();
            foreach (string st in entries) {
                try {
                    progress.Add(st);
                }
                catch (Exception) {
                }
            }
            // With the list "0,2,0,0,0,0,0,5,5,5", id 1 and increment 1, slot 1 becomes "3".
            progress[id] = (float.Parse(progress[id]) + increment) + string.Empty;
            if (float.Parse(progress[7]) < float.Parse(PlayerPrefs.GetString("score"))) {
                progress[7] = float.Parse(PlayerPrefs.GetString("score")) + string.Empty;
            }
            if (float.Parse(progress[8]) < float.Parse(PlayerPrefs.GetString("score"))) {
                progress[8] = float.Parse(PlayerPrefs.GetString("score")) + string.Empty;
            }
            if (float.Parse(progress[9]) < float.Parse(PlayerPrefs.GetString("score"))) {
                progress[9] = float.Parse(PlayerPrefs.GetString("score")) + string.Empty;
            }

            string temp = string.Empty;
            for (int i = 0; i < progress.Count; i++) {
                if (i != 0) {
                    temp = temp + ",";
                }
                temp = temp + progress[i];
            }
            PlayerPrefs.SetString("achievement", temp);
            Debug.Log(temp);
            progress.Clear();

            server.GetComponent<serverManager>().setCollectables();
        }
    }
}
