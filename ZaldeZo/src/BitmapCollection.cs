/*
 * Holds Bitmaps in a typed list on top of CollectionBase, and Dispose releases every bitmap it
 * still holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace ZaldeZo
{
    public sealed class BitmapCollection : CollectionBase, IDisposable
    {
        public Bitmap this[int index]
        {
            get
            {
                return (Bitmap)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        public void Add(Bitmap bitmap)
        {
            List.Add(bitmap);
        }

        public void Remove(Bitmap bitmap)
        {
            List.Remove(bitmap);
        }

        /// <summary>
        /// Skips null entries. The disposed bitmaps stay in the list, so they should not be used
        /// after this call.
        /// </summary>
        public void Dispose()
        {
            foreach (Bitmap image in this)
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }
        }
    }
}
