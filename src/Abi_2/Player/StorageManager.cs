/*
 * Game component registered as a service that keeps the player's save data in memory and reads or
 * writes it as XML in "Musicus2.sav" inside the "Musicus2" storage container. Device access goes
 * through CheckStorage. For player 0 it starts the asynchronous storage-device selector and
 * returns false until one is chosen. The GetStorage and CallbackAlertMessageBox callbacks update
 * the pending and alert flags that later CheckStorage calls read. If no device is picked, an alert
 * offers option 0 to turn saving off; after that, loads and saves find no device and do nothing.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.Xml;
using Abi_2.PlayGame;

namespace Abi_2.Player{
    /// <summary>
    /// ゲームの設定を読み書きするサービス
    /// </summary>
    public class StorageManager : GameComponent {
        /// <summary>
        /// True from the moment the selector is started until a device arrives or the alert is
        /// answered; while set, CheckStorage will not open another selector.
        /// </summary>
        private bool storagePendin = false;
        /// <summary>
        /// Set by GetStorage when no connected device came back; makes CheckStorage show the alert
        /// dialog.
        /// </summary>
        private bool storagealert = false;

        private SaveData savedata;
        private StorageDevice storage;

        public StorageDevice StorageDevice {
            // Reading this property can start the selector dialog as a side effect; it returns
            // null while no device has been obtained.
            get {
                this.CheckStorage();
                return this.storage;
            }
        }

        /// <summary>
        /// プレイヤーの設定
        /// </summary>
        public SaveData SaveData {
            get {
                // Returns the in-memory copy only; nothing is read from disk here.
                return this.GetSaveData();
            }
        }

        public bool IsSave { get; set; }

        /// <summary>
        /// StorageManagerクラスのコンストラクタ
        /// </summary>
        /// <param name="game"></param>
        public StorageManager(Game game)
            : base(game) {
                // Registered under its own type so other components can find it through
                // Game.Services.
                Game.Services.AddService(typeof(StorageManager), this);
        }

        public override void Initialize() {
            // Data starts as defaults; disk contents replace them only when LoadData is called.
            this.IsSave = true;
            this.savedata = this.InitSaveData();
            base.Initialize();
        }

        public void Reset() {
            // Same reset as Initialize: saving is re-enabled and in-memory data goes back to
            // defaults, with the file left untouched.
            this.IsSave = true;
            this.savedata = this.InitSaveData();
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
        }

        private SaveData InitSaveData() {
            // Every rank slot gets score 0, MaxSS 0 and name "---", and the first three stages are
            // open. This requires SaveData's arrays to be allocated with at least three OpenStage
            // entries.
            var data = new SaveData();
            for(int i = 0; i < data.RankData.Length; i++) {
                data.RankData[i] = new ScoreData();
                data.RankData[i].Score = 0;
                data.RankData[i].MaxSS = 0;
                data.RankData[i].GamerName = "---";
            }
            data.OpenStage[0] = true;
            data.OpenStage[1] = true;
            data.OpenStage[2] = true;

            return data;

        }

        //プレイヤーの設定データの取得
        public SaveData GetSaveData() {
            return this.savedata;
        }

        //ファイルの読み込み
        public SaveData LoadData() {
            // Starting from defaults means no device, a missing file or unreadable XML all return
            // defaults.
            SaveData result = this.InitSaveData();
            try {
                // Invokes CheckStorage; on the first call no device is held yet, so the selector
                // starts and this load returns defaults.
                if(this.StorageDevice != null) {
                    using(StorageContainer storage = this.StorageDevice.OpenContainer("Musicus2")) {
                        string filename = Path.Combine(storage.Path, "Musicus2.sav");
                        if(File.Exists(filename)) {

                            // Any error while opening or deserializing is swallowed, leaving
                            // result at defaults.
                            try {
                                FileStream stream = File.Open(filename, FileMode.Open, FileAccess.Read);
                                XmlSerializer serializer = new XmlSerializer(typeof(SaveData));
                                XmlReader reader = XmlReader.Create(stream);
                                // Deserialization happens only if the XML root matches what
                                // SaveData serializes to.
                                if(serializer.CanDeserialize(reader)) {
                                    result = (SaveData)serializer.Deserialize(reader);
                                }
                                reader.Close();
                                stream.Close();

                            }
                            catch {
                            }
                            
                        }
                        storage.Dispose();
                    }

                }

            } catch(GamerPrivilegeException) {
                // After this exception the data is reset, the device dropped, and device selection
                // started again.
                this.Reset();
                this.storage = null;
                this.CheckStorage();
            }
            // Whatever path was taken, the returned data also becomes the in-memory copy.
            this.savedata = result;
            return result;
        }

        //プレイヤーの設定データの保存
        public void SaveScore(SaveData data) {
            // With no device the call returns silently and nothing is written.
            if(this.StorageDevice != null) {
                using(StorageContainer storage = this.StorageDevice.OpenContainer("Musicus2")) {
                    string filename = Path.Combine(storage.Path, "Musicus2.sav");
                    if(File.Exists(filename)) {
                        File.Delete(filename);
                    }
                    FileStream stream = File.Open(filename, FileMode.Create, FileAccess.Write);
                    XmlSerializer file = new XmlSerializer(typeof(SaveData));
                    // Writes the argument, not the stored savedata field, which stays unchanged.
                    file.Serialize(stream, data);
                    stream.Close();
                    storage.Dispose();
                }
            }
        }

        // ストレージが使えるか調べる
        public bool CheckStorage() {
            // While any Guide UI is visible, or once saving is turned off, the method returns true
            // without checking devices.
            if(!Guide.IsVisible && this.IsSave) {
                PlayerManager player = this.Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;
                if(player == null)
                    throw new InvalidOperationException("PlayerManagerが見つかりません");

                // No player info for player 0 means no index to open the selector for.
                if(player.PlayerInfo[0] == null)
                    return false;

                // ストレージ確認中でない
                if(!this.storagePendin) {
                    // 接続を持っていない or 切れてしまった
                    if(this.storage == null || !this.storage.IsConnected) {
                        try {
                            // Pending is set before the call so re-entrant checks don't start a
                            // second selector; GetStorage runs later.
                            this.storagePendin = true;
                            this.storage = null;
                            Guide.BeginShowStorageDeviceSelector(player.PlayerInfo[0].Index, this.GetStorage, null);
                        }
                        catch {
                            // If the selector could not be opened, clearing the flag lets the next
                            // call try again.
                            this.storagePendin = false;
                            this.storage = null;
                        }
                        return false;
                    }
                }
                // Reached when a connected device is held or a selection is pending. Without an
                // alert it returns true, so true does not guarantee that StorageDevice is
                // non-null.
                if(this.storagealert) {
                    GameInfoService gameInfo = this.Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
                    if(gameInfo == null)
                        throw new InvalidOperationException("GameInfoServiceが見つかりません");

                    string title = gameInfo.TextList["error2"];
                    string message = gameInfo.TextList["error5"];
                    string option1 = gameInfo.TextList["error3"];
                    string option2 = gameInfo.TextList["error4"];

                    // ストレージ未選択
                    string[] options = new string[] {option1, option2};
                    // Button 0 (text "error3") is the default; its meaning is handled in
                    // CallbackAlertMessageBox.
                    Guide.BeginShowMessageBox(player.PlayerInfo[0].Index,
                        title, message, options, 0,
                        MessageBoxIcon.Warning, CallbackAlertMessageBox, null);

                    return false;
                }
            }
            return true;
        }

        // ストレージを取得できた
        private void GetStorage(IAsyncResult result) {
            StorageDevice storage = Guide.EndShowStorageDeviceSelector(result);
            // On failure storagePendin stays true, so no new selector opens until the alert is
            // answered.
            if(storage != null && storage.IsConnected) {
                this.storage = storage;
                this.storagePendin = false;

            }
            else {
                this.storagealert = true;
            }

        }

        // ストレージが取得できなかったときのアラートダイアログ
        private void CallbackAlertMessageBox(IAsyncResult result) {
            int? returnIndex = Guide.EndShowMessageBox(result);
            // Only button 0 turns saving off; any other button, or a closed box (null), keeps
            // IsSave true.
            if(returnIndex.HasValue && returnIndex.Value == 0) {
                this.IsSave = false;
            }
            // Clearing both flags lets the next CheckStorage open the selector again when saving
            // is still on.
            this.storagePendin = false;
            this.storagealert = false;
        }


    }
}
