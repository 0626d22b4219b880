/*
 * Loads textures from the content folder's Sprites directory and turns them into named Sprite
 * instances with computed origins. Requests are first queued in toLoad, either by the LoadSprite
 * overloads or by LoadContent, which scans every subfolder and the root for .xnb files. Four
 * background workers then claim queue indices through a shared counter and build sprites in
 * parallel. Content loads and dictionary writes are serialized on the content manager's lock, and
 * IsFinishedLoading reports when every worker has finished. Sprites are looked up by lowercase
 * path with Get, and GetPath maps a sprite back to its path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Threading;

namespace TALBETRA {
    /// <summary>
    /// One adjustment to a sprite origin on one axis. AddSprite adds (int)(ChangePercent * chosen
    /// dimension) + ChangeValue to that axis.
    /// </summary>
    public struct OriginModification {
        public int ChangeValue;
        public float ChangePercent;
        public Change ChangeVariable;
        public Relative Relative;
        /// <summary>
        /// Fixed pixel offset: ChangePercent is 0, so the default Relative choice contributes
        /// nothing.
        /// </summary>
        public OriginModification(int changeValue, Change changeVariable) {
            ChangeValue = changeValue;
            ChangeVariable = changeVariable;
            Relative = Relative.BoundingWidth;
            ChangePercent = 0;
        }

        /// <summary>
        /// Offset proportional to a chosen bounding-box or texture dimension; ChangeValue is 0, so
        /// only the percentage applies.
        /// </summary>
        public OriginModification(float changePercent, Change changeVariable, Relative relative) {
            ChangePercent = changePercent;
            ChangeVariable = changeVariable;
            Relative = relative;
            ChangeValue = 0;
        }
    }

    public class SpriteLoadingInformation {
        public string SpritePath = "N/A";
        public OriginStarts OriginStartX;
        public OriginStarts OriginStartY;
        public OriginModification[] OriginModifications;
        public int StripColumns = 1;
        public int StripRows = 1;
        /// <summary>
        /// Defaults describe a single-frame sprite with a minimal bounding box and one Transparent
        /// colour, which AddSprite treats as "use the base texture only".
        /// </summary>
        public Rectangle BoundingBoxArea = Sprite.MINIMAL_BOUNDING_BOX;
        public bool ComplicatedShape = false;
        public Color[] Colors = new Color[] { Color.Transparent };
    }

    public class SpriteLibrary {
        //Multi-thread oriented code
        private const int WORKERS = 4;
        //Used for loading textures
        private readonly object locker = new object();
        /// <summary>
        /// Each worker runs LoadSprites with its own index and signals its matching event when it
        /// runs out of work.
        /// </summary>
        private Thread[] loaderThreads = new Thread[WORKERS];
        private AutoResetEvent[] workFinishedEvents = new AutoResetEvent[WORKERS];
        public const int ALPHA_THRESHOLD = 124;
        private readonly object syncLock;
        private int[] affinityIds = new int[] {1, 3, 4, 5 };
        private int nextToCheck = 0, finishedThreads = 0;
        /// <summary>
        /// Keys are always lowercase paths, with a colour index appended when several colours are
        /// requested; spritePaths is the reverse map.
        /// </summary>
        private Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        private Dictionary<Sprite, string> spritePaths = new Dictionary<Sprite, string>();
        /// <summary>
        /// Requests are appended on the calling thread and read by the workers by index.
        /// </summary>
        private List<SpriteLoadingInformation> toLoad = new List<SpriteLoadingInformation>();
        private Game engine;
        //Creates a sprite library. Sorry, no templating =(
        public SpriteLibrary(Game engine) {
            this.engine = engine;
            //The content manager is shared with the audio player's loading thread
            syncLock = engine.Content;
        }

        #region LoadStuff
        /// <summary>
        /// The post-increment under the lock hands each worker a distinct queue index, so no
        /// request is loaded twice.
        /// </summary>
        private int GetNextToCheck() {
            int result;
            lock (locker) {
                result = nextToCheck++; 
            }
            return result;
        }
        public bool IsFinishedLoading {
            get {
                bool result;
                lock (locker) {
                    // True only after all four workers have exited their loops; before LoadContent
                    // starts them it is false.
                    result = finishedThreads == WORKERS;
                }
                return result;
            }
        }

        private void LoadSprites(int workerIndex) {
            // The loop fetches a new index each pass and re-reads toLoad.Count, ending once an
            // index at or beyond the queue length is returned.
            for (int i = GetNextToCheck(); i < toLoad.Count; i = GetNextToCheck()) {
                AddSprite(toLoad[i]);
            }
            workFinishedEvents[workerIndex].Set();
            lock (locker) {
                finishedThreads++;
            }
        }

        internal void LoadContent() {
            //Load all of the sprites in the folders, then load the rest
            foreach (string folderPath in GetFolders()) {
                foreach (string spritePath in GetTexturesInFolder(folderPath)) {
                    // A path already queued, compared case-insensitively, is skipped, so requests
                    // queued earlier through LoadSprite with custom settings win over these
                    // full-frame defaults.
                    if (toLoad.Any(x => x.SpritePath.ToLower() == spritePath.ToLower()) == false) {
                        LoadSprite(new SpriteLoadingInformation() { SpritePath = spritePath, BoundingBoxArea = Sprite.MAXIMUM_BOUNDING_BOX });
                    }
                }
            }
            //Repeat for root
            foreach (string spritePath in GetTexturesInFolder("")) {
                if (toLoad.Any(x => x.SpritePath.ToLower() == spritePath.ToLower()) == false) {
                    LoadSprite(new SpriteLoadingInformation() { SpritePath = spritePath, BoundingBoxArea = Sprite.MAXIMUM_BOUNDING_BOX });
                }
            }
            //Create our threads and begin loading
            for (int i = 0; i < WORKERS; i++)
            {
                int workerIndex = i;
                // workerIndex is copied per iteration so each lambda captures its own value rather
                // than the shared loop variable.
                loaderThreads[i] = new Thread(() => LoadSprites(workerIndex));
                workFinishedEvents[i] = new AutoResetEvent(false);
                // Background threads do not keep the process alive if the game exits while
                // loading.
                loaderThreads[i].IsBackground = true;
                loaderThreads[i].Start();
            }
        }

        private List<string> GetFolders() {
            List<string> result = new List<string>();
            // Throws DirectoryNotFoundException when there is no Sprites folder; only the first
            // level of subfolders is listed.
            DirectoryInfo directory = new DirectoryInfo(engine.Content.RootDirectory + "/Sprites");
            if (!directory.Exists) {
                throw new DirectoryNotFoundException();
            }
            foreach (DirectoryInfo folder in directory.GetDirectories("*")) {
                // Adding 8 skips "Sprites" plus the following separator, so
                // ".../Content/Sprites/Enemies" becomes "Enemies", with any backslashes turned
                // into forward slashes.
                result.Add(folder.FullName.Substring(folder.FullName.IndexOf("Sprites") + 8).Replace('\\', '/'));
            }
            return result;
        }

        private List<string> GetTexturesInFolder(string folderPath) {
            List<string> result = new List<string>();
            DirectoryInfo directory = new DirectoryInfo(engine.Content.RootDirectory + "/Sprites/" + folderPath);
            if (!directory.Exists) {
                throw new DirectoryNotFoundException();
            }
            foreach (FileInfo file in directory.GetFiles("*.xnb")) {
                // The extension is dropped to form a content asset name, so "bat.xnb" in folder
                // "Enemies" yields "Enemies/bat".
                string path = file.Name.Replace(".xnb", "");
                if (folderPath.Equals("")) {
                    result.Add(path);
                }
                else {
                    result.Add(folderPath + "/" + path);
                }
            }
            return result;
        }

        private void AddSprite(SpriteLoadingInformation info) {
            //Load the texture
            Texture2D texture;
            // The content manager is also used by another loading thread, so every Load call is
            // made under its lock.
            lock (syncLock) {
                texture = engine.Content.Load<Texture2D>("Sprites/" + info.SpritePath);
            }
            //Create the sprite
            Rectangle boundingBox;
            // A full-cell box is one frame of the strip: a 256x64 texture with 4 columns and 1 row
            // gives a 64x64 box at the origin.
            if (info.BoundingBoxArea == Sprite.MAXIMUM_BOUNDING_BOX) {
                boundingBox = new Rectangle(0, 0, texture.Width / info.StripColumns, texture.Height / info.StripRows);
            }
            else if (info.BoundingBoxArea == Sprite.MINIMAL_BOUNDING_BOX) {
                // The minimal box is computed inside the first frame cell.
                boundingBox = Sprite.GetMinimalBoundingBox(texture, new Rectangle(0, 0, texture.Width / info.StripColumns, texture.Height / info.StripRows));
            }
            else {
                // Any other rectangle is treated as the area within which the minimal box is
                // searched.
                boundingBox = Sprite.GetMinimalBoundingBox(texture, info.BoundingBoxArea);
            }
            int newOriginX = 0;
            int newOriginY = 0;
            // The origin first snaps to the start, centre or end of the computed box on each axis;
            // values with no case here, such as Zero, leave it at 0.
            switch (info.OriginStartX) {
                case OriginStarts.Start:
                    newOriginX = boundingBox.X;
                    break;
                case OriginStarts.Middle:
                    newOriginX = boundingBox.Center.X;
                    break;
                case OriginStarts.End:
                    newOriginX = boundingBox.Right;
                    break;
            }
            switch (info.OriginStartY) {
                case OriginStarts.Start:
                    newOriginY = boundingBox.Y;
                    break;
                case OriginStarts.Middle:
                    newOriginY = boundingBox.Center.Y;
                    break;
                case OriginStarts.End:
                    newOriginY = boundingBox.Bottom;
                    break;
            }
            if (info.OriginModifications != null) {
                // Modifications accumulate in order. For example, an X change of 0.5 relative to a
                // 40-pixel-wide box plus a ChangeValue of 3 moves the origin right by 23; the cast
                // truncates the fractional part.
                foreach (OriginModification originMod in info.OriginModifications) {
                    if (originMod.ChangeVariable == Change.X) {
                        if (originMod.Relative == Relative.BoundingWidth) {
                            newOriginX += (int)(originMod.ChangePercent * boundingBox.Width) + originMod.ChangeValue;
                        }
                        else if (originMod.Relative == Relative.BoundingHeight) {
                            newOriginX += (int)(originMod.ChangePercent * boundingBox.Height) + originMod.ChangeValue;
                        }
                        else if (originMod.Relative == Relative.TextureWidth) {
                            newOriginX += (int)(originMod.ChangePercent * texture.Width) + originMod.ChangeValue;
                        }
                        else if (originMod.Relative == Relative.TextureHeight) {
                            newOriginX += (int)(originMod.ChangePercent * texture.Height) + originMod.ChangeValue;
                        }
                    }
                    else if (originMod.ChangeVariable == Change.Y) {
                        if (originMod.Relative == Relative.BoundingWidth) {
                            newOriginY += (int)(originMod.ChangePercent * boundingBox.Width) + originMod.ChangeValue;
                        }
                        else if (originMod.Relative == Relative.BoundingHeight) {
                            newOriginY += (int)(originMod.ChangePercent * boundingBox.Height) + originMod.ChangeValue;
                        }
                        else if (originMod.Relative == Relative.TextureWidth) {
                            newOriginY += (int)(originMod.ChangePercent * texture.Width) + originMod.ChangeValue;
                        }
                        else if (originMod.Relative == Relative.TextureHeight) {
                            newOriginY += (int)(originMod.ChangePercent * texture.Height) + originMod.ChangeValue;
                        }

                    }
                }
            }
            for (int i = 0; i < info.Colors.Length; i++) {
                // The colour index is appended only when there are several colours. For example,
                // "hero" with two colours produces "hero0" and "hero1".
                string name = info.SpritePath + (info.Colors.Length > 1 ? i.ToString() : "");
                Texture2D colorTexture = texture;
                if (info.Colors[i] != Color.Transparent) {
                    lock (syncLock) {
                        // A non-transparent colour loads a separate pre-coloured asset whose name
                        // ends in the colour's decimal R, G and B values. For example, "hero1"
                        // with red 255, 0, 0 loads "Sprites/hero125500".
                        colorTexture = engine.Content.Load<Texture2D>("Sprites/" + name + info.Colors[i].R + info.Colors[i].G + info.Colors[i].B);
                    }
                }
                name = name.ToLower();
                // The sprite receives the requested BoundingBoxArea rather than the computed box;
                // the computed box only determines the origin.
                Sprite sprite = new Sprite(colorTexture, new Vector2(newOriginX, newOriginY), info.BoundingBoxArea, info.StripColumns, info.StripRows, info.ComplicatedShape);
                //Should never arise as we've checked already, but safety's not a bad thing
                lock (syncLock) {
                    // Several workers add entries at once, so the dictionaries are only written
                    // under the lock.
                    sprites.Add(name, sprite);
                    spritePaths.Add(sprite, name);
                }
            }
        }
        #endregion
        /// <summary>
        /// This only queues the request; the texture is loaded later by a worker. Paths are
        /// compared case-insensitively against both loaded and queued sprites.
        /// </summary>
        public void LoadSprite(SpriteLoadingInformation newSpriteInfo) {
            if (sprites.ContainsKey(newSpriteInfo.SpritePath.ToLower()) || toLoad.Any(x => x.SpritePath.ToLower() == newSpriteInfo.SpritePath.ToLower())) {
                throw new InvalidOperationException("The sprite has already been loaded.");
            }
            toLoad.Add(newSpriteInfo);
        }

        public void LoadSprite(string spritePath, OriginStarts originStartX, OriginStarts originStartY, OriginModification[] mods, int columns, int rows, Rectangle boundingBoxArea, bool complicatedShape, Color[] colors) {
            SpriteLoadingInformation info = new SpriteLoadingInformation() { SpritePath = spritePath, OriginStartX = originStartX, OriginStartY = originStartY, OriginModifications = mods, StripColumns = columns, StripRows = rows, BoundingBoxArea = boundingBoxArea, ComplicatedShape = complicatedShape, Colors = colors };
            LoadSprite(info);
        }

        public void LoadSprite(string spritePath, OriginStarts originStartX, OriginStarts originStartY, OriginModification[] mods, int frames, Rectangle boundingBoxArea, bool complicatedShape) {
            // The frames count becomes the column count with a single row, and the sprite uses
            // only its base texture colour.
            LoadSprite(spritePath, originStartX, originStartY, mods, frames, 1, boundingBoxArea, complicatedShape, new Color[] { Color.Transparent });
        }

        public void LoadSprite(string spritePath, OriginStarts originStartX, OriginStarts originStartY, OriginModification[] mods, int frames, Rectangle boundingBoxArea) {
            LoadSprite(spritePath, originStartX, originStartY, mods, frames, 1, boundingBoxArea, false, new Color[] { Color.Transparent });
        }

        public void LoadSprite(string spritePath, OriginStarts originStartX, OriginStarts originStartY, OriginModification[] mods, int columns, int rows) {
            LoadSprite(spritePath, originStartX, originStartY, mods, columns, rows, Sprite.MINIMAL_BOUNDING_BOX, false, new Color[] { Color.Transparent });
        }

        public void LoadSprite(string spritePath, OriginStarts originStartX, OriginStarts originStartY, OriginModification[] mods, int frames) {
            LoadSprite(spritePath, originStartX, originStartY, mods, frames, 1, Sprite.MINIMAL_BOUNDING_BOX, false, new Color[] { Color.Transparent });
        }

        public void LoadSprite(string spritePath, OriginStarts originStartX, OriginStarts originStartY, OriginModification[] mods) {
            // Resolves to the frames-plus-area overload with one frame and a minimal bounding box.
            LoadSprite(spritePath, originStartX, originStartY, mods, 1, Sprite.MINIMAL_BOUNDING_BOX);
        }

        public void LoadSprite(string spritePath, OriginStarts originStartX, OriginStarts originStartY) {
            LoadSprite(spritePath, originStartX, originStartY, new OriginModification[0]);
        }

        public void LoadSprite(string spritePath, OriginStarts originStart) {
            LoadSprite(spritePath, originStart, originStart);
        }

        public void LoadSprite(string spritePath) {
            // OriginStarts.Zero matches no case in AddSprite's origin switches, so the origin
            // starts at 0,0 before any modifications.
            LoadSprite(spritePath, OriginStarts.Zero);
        }

        public Sprite Get(string path) {
            // Lookup is case-insensitive because keys are stored lowercase. A sprite still waiting
            // in the queue is not found yet, and the lookup throws.
            if (sprites.Keys.Contains(path.ToLower())) {
                return sprites[path.ToLower()];
            }
            else {
                throw new IndexOutOfRangeException("No sprite found with the path: " + path);
            }
        }

        public string GetPath(Sprite sprite) {
            string retVal;
            // TryGetValue leaves retVal null when the sprite is not registered, which triggers the
            // exception below.
            spritePaths.TryGetValue(sprite, out retVal);
            if (retVal == null) {
                throw new IndexOutOfRangeException("Cannot find a the sprite you're looking for.");
            }
            else return retVal;
        }
    }
}
