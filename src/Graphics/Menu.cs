using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GARRINIX.Multispaceinvaders.Graphics
{
    /// <summary>
    /// A column of menu entries with one selected entry; disabled entries are passed over.
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// Vertical position of the first entry, below the title of the scene.
        /// </summary>
        public const float TOP = 200f;

        private List<MenuItem> items;

        /// <summary>
        /// Index of the selected entry in items.
        /// </summary>
        private int selectedIndex;

        public List<MenuItem> Items
        {
            get { return items; }
        }

        /// <summary>
        /// The selected entry, null when no enabled entry is selected.
        /// </summary>
        public MenuItem SelectedItem
        {
            get
            {
                if (selectedIndex < items.Count && !items[selectedIndex].IsDisabled)
                    return items[selectedIndex];
                return null;
            }
        }

        public Menu()
        {
            items = new List<MenuItem>();
            selectedIndex = 0;
        }

        public void SelectNext()
        {
            Select(1);
        }

        public void SelectPrevious()
        {
            Select(-1);
        }

        /// <summary>
        /// Moves the selection to the nearest enabled entry in the given direction, going round the ends.
        /// </summary>
        /// <param name="step">1 to go down, -1 to go up.</param>
        private void Select(int step)
        {
            for (int i = 1; i <= items.Count; i++)
            {
                int index = ((selectedIndex + step * i) % items.Count + items.Count) % items.Count;
                if (!items[index].IsDisabled)
                {
                    selectedIndex = index;
                    return;
                }
            }
        }

        /// <summary>
        /// Draws the entries centred in a column, the selected one in its own font and colour.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, SpriteFont font, SpriteFont selectFont)
        {
            float centerX = spriteBatch.GraphicsDevice.Viewport.Width / 2;
            Vector2 position = new Vector2(centerX, TOP);

            spriteBatch.Begin();
            foreach (MenuItem item in items)
            {
                bool selected = item == SelectedItem;
                SpriteFont itemFont = selected ? selectFont : font;
                Vector2 size = itemFont.MeasureString(item.Name);
                position.X = centerX - size.X / 2;
                spriteBatch.DrawString(itemFont, item.Name, position, selected ? Color.Yellow : Color.White);
                position.Y += selectFont.LineSpacing;
            }
            spriteBatch.End();
        }
    }
}
