// Stand-in for the Outpost backend (game server not rebuilt): each GameUpdate of the shared model written as the message
// the client's processor reads (GameController's map from ServerMessageCode to the Game, Entity, Mercenary, Item, Crate,
// Projectile, Weapon, Map, Shrink, Quest and Observer processors), field by field in the order they read them. An
// entity's info is its angle, position, position after its speed, maximum speed and target linear speed
// (GameController.ProcessEntityInfo). An update no processor reads is not sent.
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;

namespace OutpostServer
{
    internal static class MatchMessages
    {
        public static Message Point(this Message message, Point point) => message.Point(point.X, point.Y, point.Z);

        public static Message EntityInfo(this Message message, Entity entity) =>
            message.Float(entity.Angle).Point(entity.Collider.Position).Point(entity.Collider.Position + entity.Speed).Float(entity.MaxSpeed)
                .Float(entity.TargetLinearSpeed);

        private static int IdOf(Entity entity) => entity?.Id ?? -1;

        public static Message MercenaryIn(Mercenary m) =>
            new Message(ServerCode.MercenaryIn).Int(m.Id).UInt(m.Level).Byte(m.TeamIndex).Str(m.CmClass.Id).Str(m.Name).EntityInfo(m)
                .Int(m.Weapon.Id).Int(m.SpecialWeapon.Id).Bool(m.Alive);

        public static Message Write(GameUpdate update)
        {
            switch (update)
            {
                case GameUpdate_GameResume _: return new Message(ServerCode.GameResume);
                case GameUpdate_InitialItemsDeployed _: return new Message(ServerCode.InitialItemsDeployed);
                case GameUpdate_SupplyTeamItemCountUpdate u: return new Message(ServerCode.SupplyTeamItemCountUpdate).Byte(u.TeamIndex).Byte(u.ItemCount).Byte(u.VictoryCount);
                case GameUpdate_EventStart u: return new Message(ServerCode.EventStart).Str(u.CmEventId).Int(u.WeaponId);
                case GameUpdate_EventEnd u: return new Message(ServerCode.EventEnd).Str(u.CmEventId).Int(u.WeaponId);
                case GameUpdate_EventWarning u: return new Message(ServerCode.EventWarning).Str(u.CmEventId).Float(u.Time);
                case GameUpdate_QuestEvent u:
                {
                    Message message = new Message(ServerCode.QuestEvent).Byte((byte)u.Type).Str(u.CmId);
                    return u.Type == Pellabex.Senso.Model.Net.QuestEventType.Kill ? message.Bool(u.WeaponIsSpecial) : message;
                }

                // Map and storm
                case GameUpdate_TileDestroyed u: return new Message(ServerCode.TileDestroyed).Int(u.Tile.X).Int(u.Tile.Z);
                case GameUpdate_TileRegenerated u: return new Message(ServerCode.TileRegenerated).Int(u.Tile.X).Int(u.Tile.Z);
                case GameUpdate_ShrinkWarning u:
                    return new Message(ServerCode.ShrinkWarning).Float(u.Time).Point(u.StartX, 0f, u.StartZ).Point(u.X, 0f, u.Z).Float(u.StartRadius)
                        .Float(u.Radius).Float(u.Duration);
                case GameUpdate_Shrink u: return new Message(ServerCode.Shrink).Point(u.X, 0f, u.Z).Float(u.Radius);
                case GameUpdate_ShrinkImpact u: return new Message(ServerCode.ShrinkImpact).Int(IdOf(u.Entity)).Float(u.Damage);

                // Mercenaries
                case GameUpdate_MercenaryUpdate u: return new Message(ServerCode.MercenaryUpdate).Int(u.Mercenary.Id).EntityInfo(u.Mercenary).Float(u.Mercenary.FixedForwardSpeed);
                case GameUpdate_MercenaryDead u: return new Message(ServerCode.MercenaryDead).Int(u.Mercenary.Id).Int(IdOf(u.Killer)).Float(u.RespawnTime).Point(u.X, u.Y, u.Z);
                case GameUpdate_MercenaryEffect u: return new Message(ServerCode.MercenaryEffect).Int(u.Mercenary.Id).Str(u.Effect).Int(u.Duration);
                case GameUpdate_MercenaryRespawn u: return new Message(ServerCode.MercenaryRespawn).Int(u.Mercenary.Id).EntityInfo(u.Mercenary);
                case GameUpdate_MercenaryStartGuidingProjectile u: return new Message(ServerCode.StartGuidingProjectile).Int(u.Mercenary.Id).Int(IdOf(u.Projectile));
                case GameUpdate_MercenaryStopGuidingProjectile u: return new Message(ServerCode.StopGuidingProjectile).Int(u.Mercenary.Id);
                case GameUpdate_MercenaryFlareStatusChange u: return new Message(ServerCode.MercenaryFlareStatusChange).Int(u.Mercenary.Id).Bool(u.Status);
                case GameUpdate_MercenaryGrounded u: return new Message(ServerCode.MercenaryGrounded).Int(u.Mercenary.Id).Bool(u.Grounded);
                case GameUpdate_MercenaryEquipWeapon u:
                    return u.Weapon == null ? null
                        : new Message(ServerCode.MercenaryEquipWeapon).Int(u.Mercenary.Id).Int(u.Weapon.Id).Str(u.Weapon.CmWeapon.Id).Bool(u.FromReserve).Bool(u.ToReserve);
                case GameUpdate_MercenaryItemCountUpdate u:
                    return new Message(ServerCode.MercenaryItemCountUpdate).Int(u.Mercenary.Id).Byte((byte)u.Type)
                        .Int(u.Type == ItemType.Supply ? u.Mercenary.Supplies : u.Mercenary.BatteryNumericalValue);

                // Projectiles
                case GameUpdate_ProjectileIn u:
                    return new Message(ServerCode.ProjectileIn).Int(u.Projectile.Id).Int(IdOf(u.Projectile.Weapon)).Str(u.Projectile.CmProjectile.Id).Bool(false).Float(1f)
                        .EntityInfo(u.Projectile);
                case GameUpdate_ProjectileOut u: return new Message(ServerCode.ProjectileOut).Int(u.Projectile.Id).Long(0L);
                case GameUpdate_ProjectileUpdate u: return new Message(ServerCode.ProjectileUpdate).Int(u.Projectile.Id).EntityInfo(u.Projectile);
                case GameUpdate_ProjectileImpact u:
                    return new Message(ServerCode.ProjectileImpact).Int(u.Projectile.Id).Int(IdOf(u.Entity)).Point(u.Projectile.Collider.Position).Float(u.Damage);
                case GameUpdate_ProjectileSetTarget u: return new Message(ServerCode.ProjectileSetTarget).Int(u.Projectile.Id).Int(IdOf(u.Mercenary));

                // Items
                case GameUpdate_ItemIn u: return new Message(ServerCode.ItemIn).Int(u.Item.Id).Byte((byte)u.Item.ItemType).Str(u.Item.CmItem.Id).Float(u.Item.Value).EntityInfo(u.Item);
                case GameUpdate_ItemOut u: return new Message(ServerCode.ItemOut).Int(u.Item.Id).Point(u.Item.Collider.Position);
                case GameUpdate_ItemUpdate u: return new Message(ServerCode.ItemUpdate).Int(u.Item.Id).EntityInfo(u.Item);

                // Weapons
                case GameUpdate_WeaponFire u: return new Message(ServerCode.WeaponFire).Int(IdOf(u.Mercenary)).Int(u.Weapon.Id).Bool(u.Special).Float(u.Angle).Bool(u.Wielded);
                case GameUpdate_WeaponIn u:
                    return new Message(ServerCode.WeaponIn).Int(u.Weapon.Id).Str(u.Weapon.CmWeapon.Id).Int(IdOf(u.Weapon.Mercenary)).UInt(u.Weapon.Mercenary?.Level ?? 1u)
                        .Float(u.Weapon.Health).EntityInfo(u.Weapon);
                case GameUpdate_WeaponOut u: return new Message(ServerCode.WeaponOut).Int(u.Weapon.Id).Point(u.Weapon.Collider.Position);
                case GameUpdate_WeaponUpdate u: return new Message(ServerCode.WeaponUpdate).Int(u.Weapon.Id).Float(u.Weapon.Health).EntityInfo(u.Weapon);
                case GameUpdate_WeaponSetTarget u: return new Message(ServerCode.WeaponSetTarget).Int(u.Weapon.Id).Int(IdOf(u.Entity));
                case GameUpdate_WeaponStartFiring u: return new Message(ServerCode.WeaponStartFiring).Int(u.Weapon.Id);
                case GameUpdate_WeaponStopFiring u: return new Message(ServerCode.WeaponStopFiring).Int(u.Weapon.Id);

                // Entities, explosions
                case GameUpdate_EntityVisibility u: return new Message(ServerCode.EntityVisibility).Int(u.Entity.Id).Bool(u.Visible).EntityInfo(u.Entity);
                case GameUpdate_EntityInteractionStart u: return new Message(ServerCode.EntityInteractionStart).Int(IdOf(u.Entity)).Float(u.Time).Int(IdOf(u.InteractingEntity));
                case GameUpdate_EntityInteractionStop u: return new Message(ServerCode.EntityInteractionStop).Int(IdOf(u.Entity)).Int(IdOf(u.InteractingEntity));
                case GameUpdate_ExplosionIn u:
                    return new Message(ServerCode.ExplosionIn).Point(u.Explosion.Collider.Position).Float(u.Explosion.CmExplosion.EffectRadius).Int(u.Explosion.Duration)
                        .Str(u.Explosion.CmExplosion.Id);
                case GameUpdate_ExplosionImpact u:
                    return new Message(ServerCode.ExplosionImpact).Int(IdOf(u.Explosion.Weapon?.Mercenary)).Int(IdOf(u.Entity)).Point(u.Explosion.Collider.Position).Float(u.Damage);

                // Crates and drop alerts
                case GameUpdate_CrateIn u: return new Message(ServerCode.CrateIn).Int(u.Crate.Id).Float(u.Crate.Energy).Str(u.Crate.CmCrate.Id).EntityInfo(u.Crate);
                case GameUpdate_CrateOut u: return new Message(ServerCode.CrateOut).Int(u.Crate.Id).Int(IdOf(u.Weapon?.Mercenary));
                case GameUpdate_CrateUpdate u: return new Message(ServerCode.CrateUpdate).Int(u.Crate.Id).EntityInfo(u.Crate);
                case GameUpdate_CrateEnergyUpdate u: return new Message(ServerCode.CrateEnergyUpdate).Int(u.Crate.Id).Float(u.Crate.Energy);
                case GameUpdate_DropAlertIn u:
                    return new Message(ServerCode.DropAlertIn).Int(u.DropAlert.Id).Point(u.DropAlert.Collider.Position).Int((int)(u.DropAlert.Weapon?.Health ?? 0f))
                        .Float(u.DropAlert.Collider.Position.Y);
                case GameUpdate_DropAlertOut u: return new Message(ServerCode.DropAlertOut).Int(u.DropAlert.Id).Int(IdOf(u.DropAlert.Weapon?.Mercenary));

                // Votes
                case GameUpdate_EventVoteStart u: return new Message(ServerCode.EventVoteStart).Int(IdOf(u.Mercenary0)).Int(IdOf(u.Mercenary1));
                case GameUpdate_EventVoteEnd u:
                    return u.Mercenary == null ? new Message(ServerCode.EventVoteEnd).Int(-1) : new Message(ServerCode.EventVoteEnd).Int(u.Mercenary.Id).EntityInfo(u.Mercenary);
                case GameUpdate_EventVoteCount u: return new Message(ServerCode.EventVoteCount).Int(u.Count0).Int(u.Count1);
            }

            return null;
        }
    }
}
