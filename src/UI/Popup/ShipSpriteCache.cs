/*
 * Counts users per sprite. Load fetches a sprite from BundleLoadTest on its first request and
 * caches it under the requested name, and every Load adds one user. UnloadSprite removes one user
 * and forgets the sprite once none remain, so each Load should be matched by one UnloadSprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    /// <summary>
    /// Ship sprites from the asset bundle, loaded once per name and released when no image uses
    /// them any more.
    /// </summary>
    public static class ShipSpriteCache
    {
        private static readonly Dictionary<string, Sprite> ms_sprites = new Dictionary<string, Sprite>();
        private static readonly Dictionary<Sprite, int> ms_users = new Dictionary<Sprite, int>();

        public static Sprite Load(string name, Sprite fallback, Image target)
        {
            Sprite sprite;
            if (!ms_sprites.TryGetValue(name, out sprite))
            {
                sprite = BehaviourSingleton<BundleLoadTest>.Instance.GetSprite(name);
                if (sprite == null)
                {
                    // The fallback is neither cached nor counted, and UnloadSprite ignores it.
                    return fallback;
                }
                ms_sprites[name] = sprite;
                ms_users[sprite] = 0;
            }
            ms_users[sprite]++;
            return sprite;
        }

        public static void UnloadSprite(Sprite sprite)
        {
            if (sprite == null || !ms_users.ContainsKey(sprite))
            {
                return;
            }
            // At zero users both maps drop the sprite, so the next Load fetches it from
            // BundleLoadTest again.
            if (--ms_users[sprite] <= 0)
            {
                ms_users.Remove(sprite);
                ms_sprites.Remove(sprite.name);
            }
        }
    }
}
