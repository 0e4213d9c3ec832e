using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GARRINIX.Multispaceinvaders.Graphics
{
    /// <summary>
    /// Scene background: a texture stretched over the whole scene.
    /// </summary>
    public class Background
    {
        /// <summary>
        /// The picture of the background.
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// The area the picture is stretched over.
        /// </summary>
        private Rectangle area;

        public Background(Texture2D texture, int width, int height)
        {
            this.texture = texture;
            this.area = new Rectangle(0, 0, width, height);
        }

        /// <summary>
        /// Draws the background in a batch of its own, behind whatever the scene draws next.
        /// </summary>
        /// <param name="spriteBatch">The batch of the scene.</param>
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(texture, area, Color.White);
            spriteBatch.End();
        }
    }
}
