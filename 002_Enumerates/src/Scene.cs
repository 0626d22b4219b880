using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TALBETRA
{
    /// <summary>
    /// Scene is the way to create a behavioural area for the user, it loads and deletes entities and shows their user interface (menu).
    /// </summary>
    public class Scene<Inputs> : GamePart<Inputs>
    {

        ///<summary>
        ///Constructs a new Scene with the given size.
        ///</summary>
        public Scene(Engine<Inputs> engine, int width, int height)
            : base(engine)
        {
            Width = width;
            Height = height;
            // The view covers the default viewport, not the scene's Width and Height. Each new
            // scene also repoints the shared AudioPlayer service at its own view.
            View = new View<Inputs>(this, new Rectangle(0, 0, Engine.DefaultView.Width, Engine.DefaultView.Height));
            ((AudioPlayer<Inputs>)Game.Services.GetService(typeof(AudioPlayer<Inputs>))).View = View;
            // A list exists for every registered entity type name. Add, Remove and GetEntities can
            // then index without a key check. An unregistered name throws KeyNotFoundException.
            List<Type> entityTypes = Engine.GetAllEntityTypes();
            foreach (Type entityType in entityTypes)
            {
                entities.Add(entityType.Name, new List<GameObject<Inputs>>());
            }
            // A scene starts hidden and disabled even though it is already registered with the
            // game.
            this.Visible = false;
            this.Enabled = false;
            Game.Components.Add(this);
        }

        /// <summary>
        /// Destroys all entities in the scene and removes them.
        /// </summary>
        public void CleanUp()
        {
            // Live components are only marked destroyed here. Update(null) below removes and
            // disposes them.
            foreach (GameObject<Inputs> gameObject in Components)
                gameObject.Destroy();
            // Pending objects were never initialised or added to components. They are removed and
            // queued for disposal directly.
            foreach (GameObject<Inputs> gameObject in toInitialize.ToArray())
            {
                gameObject.Destroy();
                Remove(gameObject);
                toDispose.Add(gameObject);
            }
            // Runs one full update with a null GameTime. Components still enabled receive that
            // null, and FrameNumber advances.
            Update(null);
            System.GC.Collect();
        }

        View<Inputs> view;
        /// <summary>
        /// The visual view of the scene.
        /// </summary>
        public View<Inputs> View
        {
            get { return view; }
            private set { view = value; }
        }

        int width;
        /// <summary>
        /// The width of the scene.
        /// </summary>
        public int Width
        {
            get { return width; }
            private set { width = value; }
        }

        int height;
        /// <summary>
        /// The height of the scene.
        /// </summary>
        public int Height
        {
            get { return height; }
            private set { height = value; }
        }

        Matrix interfaceTransformMatrix = Matrix.Identity;
        /// <summary>
        /// Gets or sets the matrix that transforms user interface (InterfaceItem) entities.
        /// </summary>
        public Matrix InterfaceTransformMatrix { get { return interfaceTransformMatrix; } set { interfaceTransformMatrix = value; } }

        Matrix worldTransformMatrix = Matrix.Identity;
        /// <summary>
        /// Gets or sets the matrix that transforms world entities.
        /// </summary>
        public Matrix WorldTransformMatrix
        {
            get { return worldTransformMatrix; }
            set
            {
                worldTransformMatrix = value;
                // Setting the world matrix pushes it to the view at once.
                View.UpdateWorldMatrix();
            }
        }

        Dictionary<string, List<GameObject<Inputs>>> entities = new
            Dictionary<string, List<GameObject<Inputs>>>();
        List<GameObject<Inputs>> collideables = new List<GameObject<Inputs>>();

        long frameNumber;
        /// <summary>
        /// Gets how many frames the game has been running for
        /// </summary>
        public long FrameNumber
        {
            get { return frameNumber; }
            private set { frameNumber = value; }
        }
        List<GameObject<Inputs>> components = new List<GameObject<Inputs>>();
        List<GameObject<Inputs>> toInitialize = new List<GameObject<Inputs>>();
        List<GameObject<Inputs>> toDispose = new List<GameObject<Inputs>>();
        /// <summary>
        /// Gets a readonly collection of the components in this scene
        /// </summary>
        public ReadOnlyCollection<GameObject<Inputs>> Components { get { return components.AsReadOnly(); } }

        /// <summary>
        /// Adds a component (entity) to the scene
        /// </summary>
        public void Add(GameObject<Inputs> co)
        {
            // Duplicates are only detected in the list for the object's own runtime type.
            if (GetEntities(co.GetType()).Contains(co))
                throw new InvalidOperationException("A scene cannot contain duplicates.");
            // The object joins components on the next Update. It is already visible to
            // GetEntities, Nearest and collision queries now.
            toInitialize.Add(co);
            foreach (string type in Engine.GetTypes(co))
            {
                entities[type].Add(co);
            }
            // Only types with collision types registered are tracked as collideables.
            if (Engine.GetCollisionTypes(co.GetType()) != null)
            {
                collideables.Add(co);
            }
        }

        /// <summary>
        /// Removes a component (entity) from the scene
        /// </summary>
        public void Remove(GameObject<Inputs> co)
        {
            // The entity lists are touched only if the object was found, so removing twice is
            // harmless. Remove does not dispose.
            if (components.Remove(co) || toInitialize.Remove(co))
            {
                foreach (var type in Engine.GetTypes(co))
                {
                    entities[type].Remove(co);
                }
                if (Engine.GetCollisionTypes(co.GetType()) != null)
                {
                    collideables.Remove(co);
                }
            }
        }

        /// <summary>
        /// Gets the nearest entity of a given type relative to a point
        /// </summary>
        public GameObject<Inputs> Nearest(Vector2 position, Type type)
        {
            return Nearest(position, type, (GameObject<Inputs>)null);
        }

        /// <summary>
        /// Gets the nearest entity of a given type that is not null relative to a point, ignoring one entity if relevant
        /// </summary>
        public GameObject<Inputs> Nearest(Vector2 position, Type type, GameObject<Inputs> ignoreTile)
        {
            return Nearest(position, type, new GameObject<Inputs>[] { ignoreTile }, null);
        }

        /// <summary>
        /// Gets the nearest entity of a given type that is not null relative to a point, ignoring some entities if relevant
        /// </summary>
        public GameObject<Inputs> Nearest(Vector2 position, Type type, IEnumerable<GameObject<Inputs>> ignoreTiles)
        {
            return Nearest(position, type, ignoreTiles, null);
        }

        /// <summary>
        /// Gets the nearest entity of a given type that is not null relative to a point, ignoring some entities if relevant, only considering enetities satisfying the predicate
        /// </summary>
        public GameObject<Inputs> Nearest(Vector2 position, Type type, Func<GameObject<Inputs>, bool> predicate)
        {
            return Nearest(position, type, null, predicate);
        }

        /// <summary>
        /// Gets the nearest entity of a given type that is not null relative to a point, ignoring some entities if relevant, only considering enetities satisfying the predicate
        /// </summary>
        public GameObject<Inputs> Nearest(Vector2 position, Type type, IEnumerable<GameObject<Inputs>> ignoreTiles, Func<GameObject<Inputs>, bool> predicate)
        {
            GameObject<Inputs> currentNearest = null;
            // The -1 is never compared. The first candidate is taken through the null check. On
            // equal distance the earlier entity stays.
            float currentNearestDistance = -1.0f;
            // Disabled or hidden entities are never returned.
            var list = GetEntities(type).Where(x => x.Enabled && x.Visible);
            if (predicate != null)
                list = list.Where(predicate);
            foreach (GameObject<Inputs> c in list)
            {
                // A null ignore list is allowed. The single-entity overload passes an array
                // holding null, which matches no entity.
                if (ignoreTiles == null || !ignoreTiles.Contains(c))
                {
                    float curDistance = Vector2.Distance(c.Position, position);
                    if (curDistance < currentNearestDistance || currentNearest == null)
                    {
                        currentNearest = c;
                        currentNearestDistance = curDistance;
                    }
                }
            }

            return currentNearest;
        }

        /// <summary>
        /// Looks for an entity of the specified type that is in the fallingBox rectangle.
        /// </summary>
        public GameObject<Inputs> FirstEncounter(GameObject<Inputs> mover, Directions direction, Type type)
        {
            return FirstEncounter(mover.BoundingBox, direction, type, null);
        }

        /// <summary>
        /// Looks for an entity of the specified type that is in the fallingBox rectangle and fulfills the predicate given.
        /// </summary>
        public SpriteObject<Inputs> FirstEncounter(Rectangle fallingBox, Directions direction, Type type, Func<GameObject<Inputs>, bool> predicate)
        {
            // Builds a strip from the box to the scene edge in the given direction. For box
            // (10,20,5,5) moving Right with Width 100 it is (10,20,95,5). Moving Left it is
            // (0,20,15,5).
            Vector2 vector1 = Vector2.Zero, vector2 = Vector2.Zero;
            switch (direction)
            {
                case Directions.Left:
                    vector1 = new Vector2(fallingBox.Left, fallingBox.Top);
                    vector2 = new Vector2(0.0f, fallingBox.Y);
                    break;
                case Directions.Right:
                    vector1 = new Vector2(fallingBox.Left, fallingBox.Top);
                    vector2 = new Vector2(Width, fallingBox.Y);
                    break;
                case Directions.Up:
                    vector1 = new Vector2(fallingBox.Left, fallingBox.Top);
                    vector2 = new Vector2(fallingBox.X, 0.0f);
                    break;
                case Directions.Down:
                    vector1 = new Vector2(fallingBox.Left, fallingBox.Top);
                    vector2 = new Vector2(fallingBox.X, Height);
                    break;
            }
            SpriteObject<Inputs> currentNearest = null;

            Rectangle loopAround = new Rectangle((int)Math.Min(vector1.X, vector2.X), (int)Math.Min(vector1.Y, vector2.Y), (int)Math.Abs((vector1.X - vector2.X)) + fallingBox.Width, (int)Math.Abs((vector1.Y - vector2.Y)) + fallingBox.Height);
            IEnumerable<GameObject<Inputs>> list = GetEntities(type);
            if (predicate != null)
                list = list.Where(predicate);
            // Each entity is cast to SpriteObject, so a non-sprite entity of this type throws
            // InvalidCastException.
            foreach (SpriteObject<Inputs> element in list)
            {
                // Candidates not strictly closer, centre to centre, than the current hit are
                // skipped. The result is the intersecting entity nearest to the box, and ties keep
                // the first.
                if (currentNearest != null)
                    if (!(Vector2.Distance(fallingBox.Center.ToVector2(), element.BoundingBox.Center.ToVector2()) < Vector2.Distance(fallingBox.Center.ToVector2(), currentNearest.BoundingBox.Center.ToVector2())))
                        continue;
                if (CollisionRectangle(loopAround, element))
                {
                    currentNearest = element;
                }
            }
            return currentNearest;
        }

        /// <summary>
        /// Gets a readonly collection of the entities of the given type
        /// </summary>
        public ReadOnlyCollection<GameObject<Inputs>> GetEntities(Type type)
        {
            // Keyed by the short type name, so types with the same name in different namespaces
            // share a list.
            return entities[type.Name].AsReadOnly();
        }

        /// <summary>
        /// Gets a readonly collection of the entities of the given type
        /// </summary>
        public ReadOnlyCollection<GameObject<Inputs>> GetEntities<E>()
        {
            return entities[typeof(E).Name].AsReadOnly();
        }

        /// <summary>
        /// Gets a list of the entities of the given type
        /// </summary>
        public List<E> Entities<E>()
        {
            // Throws if any entity in the list is not an E.
            return entities[typeof(E).Name].Cast<E>().ToList();
        }

        public override void Update(GameTime gameTime)
        {
            //Klonar för aningen säkrare iteration
            GameObject<Inputs>[] cs = components.ToArray();
            for (int i = 0; i < cs.Length; i++)
            {
                var co = cs[i];
                // Destroyed objects leave before new ones join, so they miss all of this frame's
                // passes.
                if (co.IsDestroyed)
                {
                    Remove(co);
                    toDispose.Add(co);
                }
            }

            // Objects queued before this Update are initialised and join this frame's passes.
            foreach (GameObject<Inputs> co in toInitialize)
            {
                co.Initialize();
                components.Add(co);
            }
            toInitialize.Clear();

            // This snapshot fixes the set for all three passes. Objects added or destroyed during
            // them take effect next frame.
            cs = components.ToArray();
            for (int i = 0; i < cs.Length; i++)
            {
                var co = cs[i];
                if (co.Enabled)
                    co.UpdateBegin(gameTime);
            }

            // Disposal happens after UpdateBegin and before Update. The disposed objects are no
            // longer in the snapshot.
            if (toDispose.Count > 0)
            {
                foreach (IDisposable co in toDispose)
                {
                    co.Dispose();
                }
                toDispose.Clear();
            }

            // Every enabled object finishes UpdateBegin before any Update runs, and all Update
            // calls finish before any UpdateEnd. Enabled is rechecked in each pass.
            for (int i = 0; i < cs.Length; i++)
            {
                var co = cs[i];
                if (co.Enabled)
                    co.Update(gameTime);
            }

            for (int i = 0; i < cs.Length; i++)
            {
                var co = cs[i];
                if (co.Enabled)
                    co.UpdateEnd(gameTime);
            }

            base.Update(gameTime);
            // Counts Update calls, including the one made by CleanUp.
            FrameNumber++;
        }

        public virtual void OnShowScene()
        {
            // Relies on a list keyed by the name of GameObject<Inputs> holding every entity.
            foreach (GameObject<Inputs> entity in GetEntities<GameObject<Inputs>>())
            {
                entity.OnSceneShow();
            }
        }

        public virtual void OnHideScene()
        {

        }

        public override void Draw(GameTime gameTime)
        {
            // The world is drawn through the view first. The viewport is then reset so interface
            // items draw over the whole screen.
            if (View.Visible)
                View.Draw(gameTime);

            Game.GraphicsDevice.Viewport = Engine.DefaultView;
            // BackToFront sorts interface sprites by layer depth.
            SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearWrap,
                null, null, null, InterfaceTransformMatrix);

            // Only interface items are drawn here. World entities are drawn by the view.
            foreach (DrawableGameComponent co in Components.Where(x => x.Visible && x.InterfaceItem))
            {
                co.Draw(gameTime);
            }

            SpriteBatch.End();
            base.Draw(gameTime);
        }

        

        /// <summary>
        /// Checks if the given rectangle has a collision with an object of the given type
        /// </summary>
        public SpriteObject<Inputs> CollisionRectangle(Microsoft.Xna.Framework.Rectangle area, Type type)
        {
            return CollisionRectangle(area, type, null, null);
        }

        /// <summary>
        /// Checks if the given rectangle has a collision with an object of the given type that fulfills the predicate given.
        /// </summary>
        public SpriteObject<Inputs> CollisionRectangle(Microsoft.Xna.Framework.Rectangle area, Type type, Func<GameObject<Inputs>, bool> predicate)
        {
            return CollisionRectangle(area, type, null, predicate);
        }

        /// <summary>
        /// Checks if the given rectangle has a collision with an object of the given type that fulfills the predicate given.
        /// </summary>
        public SpriteObject<Inputs> CollisionRectangle(Microsoft.Xna.Framework.Rectangle area, Type type, SpriteObject<Inputs> ignore, Func<GameObject<Inputs>, bool> predicate)
        {
            // Returns the first match in list order, not the nearest.
            IEnumerable<GameObject<Inputs>> list = GetEntities(type).AsEnumerable();
            if (predicate != null)
                list = list.Where(predicate);
            foreach (SpriteObject<Inputs> element in list)
            {
                if (element != ignore)
                    if (CollisionRectangle(area, element))
                        return element;
            }
            return null;
        }

        /// <summary>
        /// Checks if the given rectangle has a collision with a given entity
        /// </summary>
        public bool CollisionRectangle(Microsoft.Xna.Framework.Rectangle area, SpriteObject<Inputs> entity)
        {
            // Intersects is strict, so rectangles that only share an edge do not collide.
            return area.Intersects(entity.BoundingBox);
        }
    }
}
