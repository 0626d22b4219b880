/*
 * Base scene object that keeps position, scale, angle, depth, alpha, blending and mirroring, and
 * raises an event after each change while recalculating its bounding box. Other objects can be
 * attached: at Attach their distance, direction, angle, scale ratio, alpha and depth difference
 * relative to this object are stored, and each later transformation of the parent rewrites the
 * children from those values. While rewriting a child, the parent marks it in ignoreChanges so the
 * child's own change events do not overwrite the stored offsets, whereas a change made to a child
 * directly does update them. Bounding box and attachment updates run only once
 * IgnoreTransformationUpdates is false, which it is not by default.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TALBETRA
{
    public class GameObject<Inputs> : GamePart<Inputs>
    {
        #region Position

        private Vector2 position;
        public Vector2 Position
        {
            get { return position; }
            set
            {
                // Assigning an equal value raises nothing and skips the bounding box and
                // attachment update.
                if (Position != value)
                {
                    position = value;
                    OnPositionChanged();
                }
            }
        }
        /// <summary>
        /// The bounding box and attached objects are moved before PositionChanged subscribers run,
        /// so handlers already see the updated state.
        /// </summary>
        protected virtual void OnPositionChanged()
        {
            UpdateBoundingBox();

            if (PositionChanged != null)
                PositionChanged(this);
        }
        public event GameObjectEventHandler PositionChanged; public delegate void GameObjectEventHandler(GameObject<Inputs> sender);

        /// <summary>
        /// Set once by the constructor to the initial Position; nothing here changes it afterwards.
        /// </summary>
        private Vector2 startPosition = Vector2.Zero;
        public Vector2 StartPosition
        {
            get { return startPosition; }
            private set { startPosition = value; }
        }

        #endregion

        #region Scene
        private Scene<Inputs> scene;
        public Scene<Inputs> Scene
        {
            get { return scene; }
            private set { scene = value; }
        }

        public virtual void OnSceneShow() { }
        #endregion

        #region InterfaceItem
        private bool interfaceItem;
        public bool InterfaceItem
        {
            get { return interfaceItem; }
            // Unlike Position, this setter raises the event even when the value is unchanged;
            // UpdateAttachments copies the flag to every attached object.
            set
            {
                interfaceItem = value;
                OnInterfaceItemChanged();
            }
        }
        protected virtual void OnInterfaceItemChanged()
        {
            if (InterfaceItemChanged != null)
                InterfaceItemChanged(this);
        }
        public event GameObjectEventHandler InterfaceItemChanged;
        #endregion


        #region BoundingBox

        private Rectangle boundingBox;
        public Rectangle BoundingBox
        {
            get { return boundingBox; }
            protected set { boundingBox = value; }
        }

        /// <summary>
        /// Starts true so that no bounding box or attachment work happens while the base
        /// constructor runs; SpriteObject turns it off in its own constructor.
        /// </summary>
        private bool ignoreTransformationUpdates = true;

        public bool IgnoreTransformationUpdates
        {
            get { return ignoreTransformationUpdates; }
            set { ignoreTransformationUpdates = value; }
        }

        /// <summary>
        /// NewBoundingBox is an empty hook here, so a subclass has to override it for BoundingBox
        /// to change at all.
        /// </summary>
        protected virtual void UpdateBoundingBox()
        {
            if (!IgnoreTransformationUpdates)
            {
                NewBoundingBox();
                UpdateAttachments();
            }
        }
        protected virtual void NewBoundingBox() { }

        /// <summary>
        /// Requires Scene to be set; the scene area is the rectangle from (0,0) with the scene's
        /// Width and Height.
        /// </summary>
        public bool IsOutsideScene
        {
            get
            {
                return !(new Rectangle(0, 0, Scene.Width, Scene.Height).Intersects(BoundingBox));
            }
        }

        #endregion

        #region Scale
        private Vector2 scale = new Vector2(1, 1);
        public Vector2 Scale
        {
            get { return scale; }
            set
            {
                if (Scale != value)
                {
                    scale = value;
                    OnScaleChanged();
                }
            }
        }
        public event GameObjectEventHandler ScaleChanged;
        protected virtual void OnScaleChanged()
        {
            UpdateBoundingBox();
            if (ScaleChanged != null)
                ScaleChanged(this);
        }
        #endregion

        #region Angle
        /// <summary>
        /// Angle is treated as counterclockwise with y pointing up (the attachment math uses -sin),
        /// while SpriteBatch rotation turns clockwise on screen, hence the sign flip.
        /// </summary>
        public float DrawAngle
        { get { return -Angle; } }

        private float angle;
        public float Angle
        {
            get { return angle; }
            set
            {
                if (Angle != value)
                {
                    angle = value;
                    OnAngleChanged();
                }
            }
        }
        public event GameObjectEventHandler AngleChanged;
        protected virtual void OnAngleChanged()
        {
            UpdateBoundingBox();
            if (AngleChanged != null)
                AngleChanged(this);
        }
        #endregion

        #region Depth
        /// <summary>
        /// Layer depth covered by one DepthValue step.
        /// </summary>
        const float DEPTH_VALUE = 0.0005f;
        private int depthValue;
        private float depth;
        /// <summary>
        /// GetDepth runs first, so an out-of-range value throws before either field changes;
        /// depthDifference is the per-object tie-breaker set in the constructor.
        /// </summary>
        public int DepthValue
        {
            get { return depthValue; }
            set
            {
                depth = GetDepth(value) + depthDifference;
                depthValue = value;
                OnDepthChanged();
            }
        }
        public float Depth
        {
            get { return depth; }
        }
        public event GameObjectEventHandler DepthChanged;
        protected virtual void OnDepthChanged()
        {
            UpdateAttachments();
            if (DepthChanged != null)
                DepthChanged(this);
        }
        /// <summary>
        /// Maps -1000..1000 linearly onto 0..1, e.g. 0 gives 0.5, 200 gives 0.6 and -1000 gives 0.
        /// </summary>
        public static float GetDepth(int depthValue)
        {
            if (depthValue < -1000)
                throw new IndexOutOfRangeException("Depth cannot be < -1000.");
            if (depthValue > 1000)
                throw new IndexOutOfRangeException("Depth cannot be > 1000.");

            return 0.5f + depthValue * DEPTH_VALUE;
        }
        #endregion

        #region SpriteEffect
        public SpriteEffects SpriteEffect
        {
            get { return spriteEffect; }
            set
            {
                spriteEffect = value;
                OnSpriteEffectChanged();
            }
        }
        public event GameObjectEventHandler SpriteEffectChanged;
        protected virtual void OnSpriteEffectChanged()
        {
            UpdateBoundingBox();
            if (SpriteEffectChanged != null)
                SpriteEffectChanged(this);
        }
        #endregion

        #region Attachments

        /// <summary>
        /// Both collections hold the same attached objects; the table carries the stored offsets,
        /// and Attach and Detach keep the two in step.
        /// </summary>
        private Dictionary<GameObject<Inputs>, AttachmentInfo> attachmentsTable = new Dictionary<GameObject<Inputs>, AttachmentInfo>();
        private List<GameObject<Inputs>> attachments = new List<GameObject<Inputs>>();

        /// <summary>
        /// Returns the live list; adding to it directly creates no table entry, so attachments must
        /// go through Attach and Detach.
        /// </summary>
        public List<GameObject<Inputs>> Attachments { get { return attachments; } }

        /// <summary>
        /// Rewrites every attached object from the stored offsets and this object's current
        /// transformation. Each assignment can trigger the child's own UpdateAttachments, so chains
        /// of attachments follow along.
        /// </summary>
        private void UpdateAttachments()
        {
            if (!IgnoreTransformationUpdates)
            {
                float a;
                    foreach (KeyValuePair<GameObject<Inputs>, AttachmentInfo> item in attachmentsTable)
                    {
                        // Lets the Attacheds handlers recognise that the upcoming change events
                        // come from this rewrite and must not re-record offsets.
                        ignoreChanges = item.Key;

                        // Rotates the stored direction by how far the parent turned since
                        // StartAngle, e.g. direction 0, StartAngle 0 and Angle π/2 give a=π/2.
                        a = MirrorAngle(item.Value.Direction + Angle - item.Value.StartAngle, SpriteEffect, false);

                        // -sin because screen y grows downward: with a=π/2, Distance 10 and Scale
                        // (1,1) the child sits 10 pixels above the parent.
                        item.Key.Position = Position + new Vector2((float)Math.Cos(a), -(float)Math.Sin(a)) * Scale * item.Value.Distance;
                        // Keeps the angle difference recorded at attach time, mirrored when the
                        // parent is flipped.
                        item.Key.Angle = MirrorAngle(Angle - item.Value.AngleDifference, SpriteEffect, true);
                        item.Key.Scale = Scale / item.Value.ScaleRatio;
                        // The stored alpha is the child's own alpha, so a child at 0.5 under a
                        // parent at 0.5 is drawn at 0.25.
                        item.Key.Alpha = Alpha * item.Value.Alpha;
                        // Only children that were unmirrored when attached follow the parent's
                        // mirroring; the others keep their own.
                        if (item.Value.OriginalSpriteEffect == SpriteEffects.None)
                            item.Key.SpriteEffect = SpriteEffect;
                        item.Key.DepthValue = DepthValue - item.Value.DepthDifference;
                        item.Key.InterfaceItem = InterfaceItem;
                    }
                    // Cleared so that later direct changes to a child are recorded again.
                    ignoreChanges = null;
            }
        }
        /// <summary>
        /// For a horizontal flip, reflects the angle around the parent's Angle, and for positions
        /// (imageRelated false) adds π to move to the opposite side. Example: Angle 0 and direction
        /// π/4 give 0+π+(0−π/4)=3π/4, mirroring up-right to up-left.
        /// </summary>
        private float MirrorAngle(float angle, SpriteEffects effect, bool imageRelated)
        {
                switch (effect)
                {
                    case SpriteEffects.FlipHorizontally:
                        return Angle + (imageRelated ? 0 : MathHelper.Pi) + (Angle - angle);
                    case SpriteEffects.FlipVertically:
                        return Angle + (imageRelated ? 0 : 0) + (Angle - angle);
                    default:
                        return angle;
                }
        }
        /// <summary>
        /// Throws on a duplicate attachment. It records the current relation, subscribes to the
        /// child's changes and then applies UpdateAttachments at once, so the parent's mirroring is
        /// applied immediately.
        /// </summary>
        public void Attach(GameObject<Inputs> toAttach)
        {
            if (HasAttachment(toAttach))
                throw new InvalidOperationException("An object cannot be attached to same object twice.");

            // StartAngle stores the parent's current Angle so that later rotations are measured
            // from this moment.
            attachmentsTable.Add(toAttach, new AttachmentInfo(
                Vector2.Distance(Position, toAttach.Position),
                HelpFunctions.Angle(Position, toAttach.Position),
                Angle - toAttach.Angle,
                Angle,
                Scale / toAttach.Scale,
                toAttach.Alpha,
                DepthValue - toAttach.DepthValue,
                toAttach.SpriteEffect
                ));
            attachments.Add(toAttach);
            toAttach.AngleChanged += AttachedsAngleChanged;
            toAttach.PositionChanged += AttachedsPositionChanged;
            toAttach.ScaleChanged += AttachedsScaleChanged;
            toAttach.DepthChanged += AttachedsDepthChanged;
            toAttach.AlphaChanged += AttachedsAlphaChanged;
            UpdateAttachments();
        }
        /// <summary>
        /// Removing an object that is not attached does nothing; a detached child keeps its last
        /// transformation.
        /// </summary>
        public void Detach(GameObject<Inputs> toDetach)
        {
            attachmentsTable.Remove(toDetach);
            attachments.Remove(toDetach);
            toDetach.AngleChanged -= AttachedsAngleChanged;
            toDetach.PositionChanged -= AttachedsPositionChanged;
            toDetach.ScaleChanged -= AttachedsScaleChanged;
            toDetach.DepthChanged -= AttachedsDepthChanged;
            toDetach.AlphaChanged -= AttachedsAlphaChanged;
        }
        public void DetachAll()
        {
            // Iterates over a copy because Detach removes items from the list.
            foreach (GameObject<Inputs> item in attachments.ToArray())
                Detach(item);
        }
        public bool HasAttachment(GameObject<Inputs> attachment)
        { return attachmentsTable.ContainsKey(attachment); }

        /// <summary>
        /// A reference type, so the Attacheds handlers can change fields through the dictionary
        /// indexer without reinserting the entry.
        /// </summary>
        private class AttachmentInfo
        {
            public float Distance;
            public float Direction;
            public float AngleDifference;
            public float StartAngle;
            public Vector2 ScaleRatio;
            public float Alpha;
            public int DepthDifference;
            public SpriteEffects OriginalSpriteEffect;

            public AttachmentInfo(float distance, float direction, float angleDifference, float startAngle, Vector2 scaleRatio, float alpha, int depthDifference, SpriteEffects originalSpriteEffect)
            {
                Distance = distance;
                Direction = direction;
                AngleDifference = angleDifference;
                StartAngle = startAngle;
                ScaleRatio = scaleRatio;
                Alpha = alpha;
                DepthDifference = depthDifference;
                OriginalSpriteEffect = originalSpriteEffect;
            }
        }

        /// <summary>
        /// Child currently being rewritten by UpdateAttachments; null otherwise.
        /// </summary>
        GameObject<Inputs> ignoreChanges = null;

        /// <summary>
        /// Runs only for changes made to the child directly, re-recording the offset so the change
        /// persists the next time the parent moves.
        /// </summary>
        private void AttachedsAngleChanged(GameObject<Inputs> sender)
        {
            if (sender == ignoreChanges) { return; }

            attachmentsTable[sender].AngleDifference = Angle - sender.Angle;
        }
        private void AttachedsAlphaChanged(GameObject<Inputs> sender)
        {
            if (sender == ignoreChanges) { return; }

            attachmentsTable[sender].Alpha = sender.Alpha;
        }
        /// <summary>
        /// Moving a child directly re-records its distance and direction and resets StartAngle to
        /// the parent's current Angle, since the direction is now measured at that angle.
        /// </summary>
        private void AttachedsPositionChanged(GameObject<Inputs> sender)
        {
            if (sender == ignoreChanges) { return; }

            attachmentsTable[sender].Distance = Vector2.Distance(Position, sender.Position);
            attachmentsTable[sender].Direction = HelpFunctions.Angle(Position, sender.Position);
            attachmentsTable[sender].StartAngle = Angle;
        }
        private void AttachedsScaleChanged(GameObject<Inputs> sender)
        {
            if (sender == ignoreChanges) { return; }

            attachmentsTable[sender].ScaleRatio = Scale / sender.Scale;
        }
        private void AttachedsDepthChanged(GameObject<Inputs> sender)
        {
            if (sender == ignoreChanges) { return; }

            attachmentsTable[sender].DepthDifference = DepthValue - sender.DepthValue;
        }
        #endregion

        #region VisibleEnabled
        /// <summary>
        /// Attached objects take on this object's visibility before base handling runs.
        /// </summary>
        protected override void OnVisibleChanged(object sender, EventArgs args)
        {
            foreach (KeyValuePair<GameObject<Inputs>, AttachmentInfo> item in attachmentsTable)
                item.Key.Visible = Visible;
            base.OnVisibleChanged(sender, args);
        }
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            foreach (KeyValuePair<GameObject<Inputs>, AttachmentInfo> item in attachmentsTable)
                item.Key.Enabled = Enabled;
            base.OnEnabledChanged(sender, args);
        }
        #endregion

        #region Blending
        protected Color blending = Color.White;
        public Color Blending
        {
            get { return blending; }
            set
            {
                // Converts the byte channels to the float Color constructor; an alpha of 255 is
                // replaced by the current Alpha, e.g. opaque red with Alpha 0.5 gives
                // half-transparent red, while A=128 gives about 0.5.
                blending = new Color(value.R / 255F, value.G / 255F, value.B / 255F, value.A < 255 ? value.A / 255F : Alpha);
                OnBlendingChanged();
            }
        }
        public event GameObjectEventHandler BlendingChanged;
        protected virtual void OnBlendingChanged()
        {
            UpdateAttachments();
            if (BlendingChanged != null)
                BlendingChanged(this);
        }
        #endregion

        #region Alpha
        private float alpha = 1;
        public float Alpha
        {
            get { return alpha; }
            set
            {
                // The value is clamped to 0..1 and copied into blending, e.g. 1.4 becomes 1 and
                // A=255, and 0.5 gives A=127.
                alpha = MathHelper.Clamp(value, 0, 1);
                blending.A = (byte)(Alpha * 255F);
                OnAlphaChanged();
            }
        }
        public event GameObjectEventHandler AlphaChanged;
        protected virtual void OnAlphaChanged()
        {
            UpdateAttachments();
            if (AlphaChanged != null)
                AlphaChanged(this);
        }

        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// The object registers itself with the scene before any property is set.
        /// </summary>
        public GameObject(Scene<Inputs> scene, Vector2 position)
            : base(scene.Engine)
        {
            Scene = scene;
            Scene.Add(this);
            // Must precede DepthValue = 0, because the DepthValue setter adds depthDifference.
            depthDifference = depthDifferenceNext;
            DepthValue = 0;
            // Static counter: each new object gets an offset 0.000001 lower, which separates
            // objects with equal DepthValue by creation order. It wraps to 0 after about 500
            // objects, before reaching a full DEPTH_VALUE step.
            depthDifferenceNext -= 0.000001F;
            if (depthDifferenceNext <= -DEPTH_VALUE)
                depthDifferenceNext = 0;
            // With IgnoreTransformationUpdates still true, this raises PositionChanged but
            // computes no bounding box.
            Position = position;
            StartPosition = Position;
        }

        public bool IsDestroyed
        {
            get { return isDestroyed; }
            private set { isDestroyed = value; }
        }
        public event GameObjectEventHandler Destroyed;
        /// <summary>
        /// Runs only once per object: it disables the object, raises Destroyed and destroys all
        /// attached objects.
        /// </summary>
        public void Destroy()
        {
            if (!IsDestroyed)
            {
                IsDestroyed = true;
                Enabled = false;
                OnDestroyed();
            }
        }
        /// <summary>
        /// Attached objects are destroyed recursively but remain in the table; their own
        /// IsDestroyed check stops repeated destruction.
        /// </summary>
        protected virtual void OnDestroyed()
        {
            if (Destroyed != null)
                Destroyed(this);

            foreach (KeyValuePair<GameObject<Inputs>, AttachmentInfo> attachment in attachmentsTable)
            {
                attachment.Key.Destroy();
            }
        }
        #endregion

        private static float depthDifferenceNext = 0;
        private float depthDifference;

        private SpriteEffects spriteEffect = SpriteEffects.None;

        private bool isDestroyed = false;
        private bool disableBodyNextStep = false;

        /// <summary>
        /// Applies a Disable request deferred from the previous step, so the object is hidden and
        /// disabled at the start of an update rather than mid-step.
        /// </summary>
        public virtual void UpdateBegin(GameTime gameTime)
        {
            if (disableBodyNextStep)
            {
                OnDisable();
                disableBodyNextStep = false;
            }
        }
        /// <summary>
        /// Deferred until the next UpdateBegin, whereas Enable acts at once.
        /// </summary>
        public void Disable()
        {
            disableBodyNextStep = true;
        }

        public void Enable()
        {
            OnEnable();
        }

        public virtual void OnDisable()
        {
            Visible = false;
            Enabled = false;
        }

        public virtual void OnEnable()
        {
            Visible = true;
            Enabled = true;
        }

        private Timer fadeTimer;
        /// <summary>
        /// Starting a new fade stops any running one, so only one fade timer acts on Alpha at a
        /// time.
        /// </summary>
        public void FadeTo(float fadeTo, float fadeSpeed)
        {
            if (fadeTimer != null)
                fadeTimer.Stop();
            fadeTimer = new Timer(this);
            fadeTimer.Loop = true;
            fadeTimer.Alarm += (sender) =>
            {
                // Each alarm stores the result of HelpFunctions.PointVariableTowardsVariable as
                // Alpha; the looping timer stops only when Alpha equals fadeTo exactly.
                Alpha = HelpFunctions.PointVariableTowardsVariable(Alpha, fadeTo, fadeSpeed);
                if (Alpha == fadeTo)
                {
                    sender.Stop();
                }
            };
            fadeTimer.Start(1);
        }

        /// <summary>
        /// Empty hook for subclasses, run after the step's main update.
        /// </summary>
        public virtual void UpdateEnd(GameTime gameTime)
        {
        }
    }
}
