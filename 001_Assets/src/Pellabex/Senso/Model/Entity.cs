/*
 * Base class for game entities: a cylinder collider, speed, angle, alive flag and tick lifetime,
 * with an Updated event raised on state changes. Spawn builds the collider and applies the first
 * state through ExternalUpdate. Update is meant to run once per tick. ExternalUpdate applies
 * incoming state. When prediction is on, the user's grounded mercenary or driven vehicle is
 * smoothed towards that state rather than snapped. PredictedUpdate blends angle and target speed
 * each frame using the shared config factors.
 */
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Math;
using Pellabex.Senso.Math;
using Pellabex.Senso.Physics;
using System;
using UnityEngine;

namespace Pellabex.Senso.Model
{
    public class Entity {

        /// <summary>
        /// Shared counter for all entities.
        /// </summary>
        public static int nextEntityId;

        public EntityType Type { get; }
        public int Id;
        /// <summary>
        /// Rounds to the nearest tile: X = 2.6 gives floor(3.1) = 3, and X = -0.6 gives floor(-0.1)
        /// = -1.
        /// </summary>
        public int TileX { get { return (int)System.Math.Floor(Collider.Position.X + 0.5f); } }
        public int TileZ { get { return (int)System.Math.Floor(Collider.Position.Z + 0.5f); } }
        public long LifeTime;

        public Cylinder Collider;

        public CollisionResult LastCollisionResult = new CollisionResult();

        public Point LastPosition;
        public Point Speed;
        public float Angle;

        public bool Alive;
        public float TargetLinearSpeed;
        protected Game game;
        
        public delegate void UpdatedEventHandler(Entity entity);
        public event UpdatedEventHandler Updated;

        public bool Resting;

        public Entity Interaction;
        public float MaxSpeed;

        private Pellabex.Outpost.Model.Config.Config config;

        /// <summary>
        /// The counter is pre-incremented. The call that returns int.MaxValue resets it to 0, so
        /// the next call returns 1.
        /// </summary>
        public static int GetNewId() {
            int id = ++nextEntityId;
            if (nextEntityId == int.MaxValue) {
                nextEntityId = 0;
            }
            return id;
        }

        public Entity(Game game, int id, EntityType type) {
            this.game = game;
            this.Id = id;
            this.Alive = false;
            this.LifeTime = 0;
            this.Type = type;
            this.Resting = false;

            config = ConfigManager.Config;
        }

        public virtual int GetInteractionTime() {
            return 0;
        }

        public void Spawn(float radius, float height, Point position, Point speed, float angle, float targetLinearSpeed, float maxSpeed, bool setAlive = true) {
            // The collider starts at the origin; ExternalUpdate then moves it to the spawn
            // position.
            Collider = new Cylinder(new Point(), radius, height);
            Resting = false;
            
            ExternalUpdate(position, speed, angle, targetLinearSpeed, maxSpeed, setAlive);
            // This is set after ExternalUpdate so the previous position equals the spawn point.
            LastPosition = position;
            LifeTime = 0;
        }

        public virtual void Move(Point position) {
            // Moves on dead entities are ignored and raise no event.
            if (!Alive) {
                return;
            }

            LastPosition = Collider.Position;
            Collider.Position = position;
            
            if(Updated != null) {
                Updated(this);
            }
        }

        public Cylinder GetTargetCollider() {
            // Adds Speed as a per-tick offset to give the position expected one step ahead.
            return new Cylinder(Collider.Position + this.Speed, Collider.Radius, Collider.Height);
        }

        public virtual void ComputeSpeed() {
        }
        
        /// <summary>
        /// Bounds are inclusive and only X and Z are clamped.
        /// </summary>
        public void ClampPosition(int minX, int minZ, int maxX, int maxZ) {
            if (Collider.Position.X < minX) {
                Collider.Position.X = minX;
            }
            if (Collider.Position.X > maxX) {
                Collider.Position.X = maxX;
            }
            if (Collider.Position.Z < minZ) {
                Collider.Position.Z = minZ;
            }
            if (Collider.Position.Z > maxZ) {
                Collider.Position.Z = maxZ;
            }
        }

        public virtual void Update(CollisionResult collisions) {
            this.LastCollisionResult = collisions;
            this.LifeTime++;
        }

        private float lastExternalUpdateTime;
        public void ExternalUpdate(Point position, Point speed, float angle, float targetLinearSpeed, float maxSpeed, bool setAlive = false) {
            MaxSpeed = maxSpeed;
            if(setAlive) {
                Alive = true;
            }

            if(config.Prediction) {
                GameController gameController = GameController.Instance;
                bool predicting = false;
                if (this is Mercenary) {
                    Mercenary merc = this as Mercenary;
                    predicting = gameController.IsUserMercenary(merc) && merc.Grounded;
                } else if (this is Vehicle) {
                    Vehicle vehicle = this as Vehicle;
                    predicting = gameController.IsUserDrivingVehicle(vehicle);
                }

                if (predicting) {
                    // Time since the last call, capped at one second. Two calls in the same frame
                    // give 0 and return early, after MaxSpeed and Alive were already set.
                    float dt = Mathf.Clamp01(Time.time - lastExternalUpdateTime);
                    lastExternalUpdateTime = Time.time;

                    if (dt <= 0) {
                        return;
                    }
                    if (gameController.GameInputManager.IsMoving) {

                        Vector3 position1 = Collider.Position.ToVector3();
                        Vector3 position2 = position.ToVector3();
                        Cylinder targetPosition = GetTargetCollider();

                        // Checks the tile collision between the current collider and one Speed
                        // step ahead.
                        CollisionPoint collisionPoint = game.CollideWithTiles(Collider, targetPosition, false, false);

                        if (collisionPoint.Side != CollisionSide.None && collisionPoint.Side != CollisionSide.Inside) {
                            // DeltaAngle is signed here, so a jump is taken only for a gap of more
                            // than 10 degrees in the positive direction; otherwise the angle is
                            // blended.
                            this.Angle = Mathf.DeltaAngle(Angle, angle) > 10 ? angle : MathUtils.LerpAngle(Angle, angle, config.CollisionPredictionAngleIF, dt);
                            this.TargetLinearSpeed = MathUtils.Lerp(TargetLinearSpeed, targetLinearSpeed, config.CollisionPredictionTargetLinearSpeedIF, dt);
                            
                            this.Collider.Position.X = MathUtils.Lerp(Collider.Position.X, position.X, config.CollisionPredictionPositionIF, dt);
                            // Y always comes straight from the incoming position; only X and Z are
                            // blended.
                            this.Collider.Position.Y = position.Y;
                            this.Collider.Position.Z = MathUtils.Lerp(Collider.Position.Z, position.Z, config.CollisionPredictionPositionIF, dt);
                        } else {
                            this.Angle = Mathf.DeltaAngle(Angle, angle) > 10 ? angle : MathUtils.LerpAngle(Angle, angle, config.PredictionAngleIF, dt);
                            this.TargetLinearSpeed = MathUtils.Lerp(TargetLinearSpeed, targetLinearSpeed, config.PredictionTargetLinearSpeedIF, dt);
                            
                            // A squared 3D gap over 4, meaning more than 2 units, snaps the
                            // position instead of blending it.
                            if((position1 - position2).sqrMagnitude > 4) {
                                this.Collider.Position.X = position2.x;
                                this.Collider.Position.Y = position.Y;
                                this.Collider.Position.Z = position2.z;
                            } else {
                                this.Collider.Position.X = MathUtils.Lerp(Collider.Position.X, position.X, config.PredictionPositionIF, dt);
                                this.Collider.Position.Y = position.Y;
                                this.Collider.Position.Z = MathUtils.Lerp(Collider.Position.Z, position.Z, config.PredictionPositionIF, dt);
                            }
                        }

                        if (Updated != null) {
                            Updated(this);
                        }
                    } else {
                        // reconciliation

                        float positionDistance = Point.ModuleXZ(Collider.Position - position);
                        
                        if (positionDistance > 2) {
                            this.Collider.Position = position;
                        } else if(positionDistance > config.ReconciliationPositionIFT) {
                            this.Collider.Position.X = MathUtils.Lerp(Collider.Position.X, position.X, config.ReconciliationPositionIF, dt);
                            this.Collider.Position.Y = position.Y;
                            this.Collider.Position.Z = MathUtils.Lerp(Collider.Position.Z, position.Z, config.ReconciliationPositionIF, dt);
                        }
                        this.Collider.Position.Y = position.Y;

                        // Unlike the moving branch, this branch uses the absolute difference, so a
                        // jump of more than 10 degrees in either direction snaps.
                        float angleDelta = Mathf.Abs(Mathf.DeltaAngle(Angle, angle));
                        if (angleDelta > 10) {
                            Angle = angle;
                        } else if(angleDelta > config.ReconciliationAngleIFT) {
                            Angle = MathUtils.LerpAngle(Angle, angle, config.ReconciliationAngleIF, dt);
                        }

                        TargetLinearSpeed = MathUtils.Lerp(TargetLinearSpeed, targetLinearSpeed, config.ReconciliationTargetLinearSpeedIF, dt);
                        
                        if (Updated != null) {
                            Updated(this);
                        }
                    }
                    
                    // Skips the direct assignment below, so on predicted paths LastPosition and
                    // Speed stay unchanged.
                    return;
                }
            }

            
            // Without prediction, incoming state is applied as is and the previous position is
            // kept.
            LastPosition = Collider.Position;
            Collider.Position = position;
            Angle = angle;
            TargetLinearSpeed = targetLinearSpeed;
            Speed = speed;

            if (Updated != null) {
                Updated(this);
            }
        }

        public void PredictedUpdate(float angle, float targetLinearSpeed) {
            if(!config.Prediction)
                return;

            // Uses the frame time rather than the time between updates, and changes only angle and
            // target speed, never position.
            float dt = Time.deltaTime;

            Angle = MathUtils.LerpAngle(Angle, angle, config.PredictionUpdateAngleIF, dt); ;
            TargetLinearSpeed = MathUtils.Lerp(TargetLinearSpeed, targetLinearSpeed, config.PredictionUpdateTargetLinearSpeedIF, dt);

            if (Updated != null) {
                Updated(this);
            }
        }

        /// <summary>
        /// An event can only be raised from its declaring class, so subclasses use this to raise
        /// Updated.
        /// </summary>
        protected void DispatchUpdatedEvent() {
            if (Updated != null) {
                Updated(this);
            }
        }

        public virtual void Destroy() {
            // Only clears the alive flag.
            Alive = false;
        }
    }
}
