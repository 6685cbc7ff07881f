/*
 * Pairs an image with a string key in two public fields that the constructor sets.
 */
using System.Drawing;

namespace GalnoNex.Infrastructure.Interface.BusinessEntities.KeyedImage {
    public class KeyedImage 
    {
        public string key;
        public Image image;

        public KeyedImage(string key, Image image)
        {
            this.key = key;
            this.image = image;
        }
    }
}
