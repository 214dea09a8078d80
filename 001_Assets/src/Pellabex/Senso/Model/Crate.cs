/*
 * Models a breakable crate that holds items. DoDamage lowers Energy, and at zero it hands over to
 * ProcessDead. ProcessDead unlinks any interacting entity, credits the killer, then calls
 * RemoveItems before raising Dead, so Dead handlers see the items already spawned and the list
 * empty. ComputeSpeed applies gravity each tick until the crate settles at ground height.
 */
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Physics;
using System;
using System.Collections.Generic;

namespace Pellabex.Senso.Model
{
    public class Crate : Entity {
        public float MaxEnergy;
        public float Energy;
        public List<Item> items;

        private float interactionRadius;

        public delegate void DeadEventHandler(Crate crate, Mercenary Killer);
        public event DeadEventHandler Dead;

        public delegate void ItemDroppedEventHandler(Crate crate, Item item);
        public event ItemDroppedEventHandler ItemDropped;

        public CMCrate CmCrate;

        /// <summary>
        /// MaxEnergy is taken from the starting energy. The base constructor leaves the crate not
        /// Alive until it is spawned.
        /// </summary>
        public Crate(int id, Game game, CMCrate cmCrate, int energy, float interactionRadius) : base(game, id, EntityType.Crate) {
            CmCrate = cmCrate;
            Energy = energy;
            MaxEnergy = Energy;
            items = new List<Item>();

            this.interactionRadius = interactionRadius;
        }

        public Cylinder GetInteractionArea() {
            return new Cylinder(Collider.Position, interactionRadius, 1f);
        }

        protected float gravity = -0.03f;
        public override void ComputeSpeed() {
            base.ComputeSpeed();

            // Gravity is per second and is split into per-tick steps: at a frequency of 30, each
            // tick adds -0.001 to vertical speed.
            Speed += new Point(0f, gravity / game.ServerUpdateFrequency, 0f);

            // This check runs after gravity is added, so a crate below 0.01 has its speed zeroed
            // in the same tick.
            if (Collider.Position.Y < 0.01f) {
                Collider.Position.Y = 0.01f;
                Speed = new Point();
                Resting = true;
            }
        }

        public override int GetInteractionTime() {
            return (int)(game.ServerUpdateFrequency * CmCrate.InteractionTime);
        }

        public void Populate(List<Item> items) {
            this.items.AddRange(items);
        }

        public void DoDamage(float damage, Weapon weapon) {
            // Damage to a dead crate is ignored, so this path reaches ProcessDead only once.
            if(!Alive) {
                return;
            }
            Energy -= damage;

            if (Energy <= 0f) {
                Energy = 0f;
                ProcessDead(weapon==null?null:weapon.Mercenary);
            }
        }

        public void ProcessDead(Mercenary killer) {
            if(Interaction != null) {
                Interaction.Interaction = null;
                Interaction = null;
            }
            Energy = 0;
            Alive = false;
            if (killer != null) {
                killer.Crates++;
                killer.ProcessCrateCollection(this);
            }
            RemoveItems();

            if (Dead != null) {
                Dead(this, killer);
            }
        }

        public void RemoveItems() {
            int nitems = items.Count;
            // The ring radius grows with the item count: 5 items give 0.08 + 5 * 0.008 = 0.12. A
            // single item gets radius 0 and pops straight up.
            float radius = nitems > 1 ? 0.08f + nitems * 0.008f : 0f;

            // The loop walks a snapshot, so ItemDropped handlers that change items do not alter
            // which items are spawned.
            Item[] itemClone = new Item[nitems];
            items.CopyTo(itemClone, 0);
            for (int i = 0; i < itemClone.Length; i++) {
                Item item = itemClone[i];

                // Items are spaced evenly, starting at 90 degrees: for i = 0 the sine is 1, so the
                // first item disperses along +X.
                double angle = (float)(2*System.Math.PI * i) / (nitems) + System.Math.PI / 2;
                Point SpawnPosition = new Point() {
                    X = this.Collider.Position.X,
                    Y = 0.15f,
                    Z = this.Collider.Position.Z
                };
                Point initialDispersion = new Point() {
                    X = (float)System.Math.Sin(angle) * radius,
                    Y = 0.35f,
                    Z = (float)System.Math.Cos(angle) * radius
                };
                game.Shared_SpawnEntity(item, 0.4f, 0.5f, SpawnPosition, initialDispersion, 0f, 0f, true);

                if (ItemDropped != null) {
                    ItemDropped(this, item);
                }
            }
            items.Clear();
        }
    }
}
