/*
 * Keeps one TagInfo per Id, compared case-insensitively, and merges fresh reads into the stored
 * instance so callers keep working with a single object per tag. SetTagNameByTag builds on
 * GetOrCreateTagByData, adding name and place updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventory
{
    public class TagsStorage
    {
        private readonly List<TagInfo> _tags;

        public TagsStorage()
        {
            _tags = new List<TagInfo>();
        }

        public void Clear()
        {
            _tags.Clear();
        }

        public TagInfo GetOrCreateTagByData(TagInfo tag)
        {
            if (tag == null)
                throw new ArgumentNullException("tag");

            TagInfo tg = _tags.FirstOrDefault(x => string.Equals(x.Id, tag.Id, StringComparison.OrdinalIgnoreCase));
            if (tg != null)
            {
                // Identity data (Sn, Dm, IsDmUsed) is replaced only while the stored entry has a
                // temporary id; after that, each read refreshes only the EAS value and the change
                // flags.
                if (tg.IsTempId)
                {
                    tg.Sn = tag.Sn;
                    tg.Dm = tag.Dm;
                    tg.IsDmUsed = tag.IsDmUsed;
                    tg.IsTempId = tag.IsTempId;
                }

                tg.Eas = tag.Eas;
                tg.EasWasChanged = tag.EasWasChanged;
                tg.DmWasChanged = tag.DmWasChanged;

                if (string.IsNullOrEmpty(tg.RealName) && !(string.IsNullOrEmpty(tag.RealName)))
                {
                    tg.Name = tag.Name;
                }

                return tg;
            }
            else
            {
                // An unseen tag is stored as the passed instance itself, so later changes through
                // either reference are shared.
                _tags.Add(tag);
                return tag;
            }
        }

        public TagInfo SetTagNameByTag(TagInfo tag, bool isUnknown = false)
        {
            TagInfo tgExists = GetOrCreateTagByData(tag);

            // A non-empty incoming RealName or Place overwrites the stored one; an empty value
            // keeps what is already stored.
            if(tag.RealName != "")
            {
                tgExists.RealName = tag.RealName;
            }
            else if(string.IsNullOrEmpty(tgExists.RealName))
            {
                tgExists.Name = !isUnknown ? "" : "Неизвестная книга";
            }

            if(tag.Place != "")
            {
                tgExists.Place = tag.Place;
            }

            // Name is finally set to RealName whichever branch ran above.
            tgExists.Name = tgExists.RealName;

            return tgExists;
        }
    }
}
