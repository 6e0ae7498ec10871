/*
 * Keeps image descriptors in a keyed map, lays them out one after another in a binary block, and
 * produces their bytes and total size for a given target height. The constructor builds the map.
 * SetBlockAddress assigns consecutive start addresses, and GetBinary emits bytes in the same
 * dictionary enumeration order, so the two agree.
 */
using System;
using System.Collections.Generic;

namespace Communication.Pixelate
{
    public class ImagesCollection
    {
        private Dictionary<string, ImagesCollectionItem> _descriptors;
        /// <summary>
        /// A random key made per instance and shared by every descriptor with an empty Path, so
        /// only the first such descriptor is stored.
        /// </summary>
        private Guid emptyFileName = Guid.NewGuid();
        public ImagesCollection(List<ImagesCollectionItem> descriptors)
        {
            _descriptors = new Dictionary<string, ImagesCollectionItem>();
            foreach (var d in descriptors)
            {
                string key = string.IsNullOrEmpty(d.Path) ? emptyFileName.ToString() : d.Key;
                // When keys repeat, the first descriptor is kept and later ones are dropped.
                if (!_descriptors.ContainsKey(key))
                {
                    _descriptors.Add(key, d);
                }
            }
        }

        public void SetBlockAddress(uint adress)
        {
            // Each item starts where the previous one ends. Example: base 0x100 with lengths 10
            // and 20 gives start addresses 0x100 and 0x10A.
            uint next = adress;
            foreach (var descr in _descriptors)
            {
                descr.Value.StartAddress = next;
                next += descr.Value.BinaryLength;
            }
        }

        internal int GetSize(byte targetHeight)
        {
            int size = 0;
            foreach (var item in _descriptors.Values)
            {
                size += item.GetSize(targetHeight);
            }
            return size;
        }

        public List<byte> GetBinary(byte targetHeight)
        {
            List<byte> bin = new List<byte>();
            foreach (var descr in _descriptors.Values)
            {
                bin.AddRange(descr.GetBinary(targetHeight));
            }
            return bin;
        }

        public ImagesCollectionItem GetItem(string path)
        {
            // An empty or null path maps to the same per-instance key the constructor uses for
            // descriptors without a Path.
            string key = string.IsNullOrEmpty(path) ? emptyFileName.ToString() : path;
            if (_descriptors.ContainsKey(key))
            {
                return _descriptors[key];
            }
            return null;
        }
    }
}
