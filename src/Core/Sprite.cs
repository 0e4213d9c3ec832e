namespace GARRINIX.Multispaceinvaders.Core
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    /// <summary>
    /// Couche d'abstraction par défaut pour les sprites.
    /// </summary>
    public class Sprite
    {
        #region Attributs
        /// <summary>
        /// La position du sprite, relativement à 
        /// l'angle supérieur gauche de la fenêtre du jeu.
        /// </summary>
        /// <remarks>
        /// La position d'un sprite correspond au coin supérieur gauche de sa boite englobante. 
        /// Il est à noter que cet attribut n'est actualisé lors d'une mise à jour de la position suivant la boite englobante, 
        /// c'est donc à la sous-classe d'effectuer cette tâche si elle le souhaite.
        /// </remarks>
        /// <seealso cref="Sprite.BoundingBox"/>
        private Vector2 pos;

        /// <summary>
        /// Position par rapport au coin suppérieur gauche de l'image, correspond au centre de l'image de base.
        /// </summary>
        /// <remarks>Encapsulation volontairement incomplette de façon à permettre à une sous-classe de mettre à jour le centre en accord avec un changement de sa texture.</remarks>
        protected Vector2 center;

        /// <summary>
        /// La texture servant d'affichage à ce sprite.
        /// </summary>
        /// <remarks>Cette texture n'est pas éditable post-instanciation. Cela permet de s'assurer que center reste dans un état valide.</remarks>
        private Texture2D texture;
        #endregion

        #region Propriétés
        /// <summary>
        /// La boite englobante du sprite. Par défault cette méthode renvoie
        /// une boîte correspondant aux limites de la texture, avec la position
        /// spécifiée. Les sous classes sont encouragées à surcharger cette 
        /// propriété si besoin.
        /// </summary>
        public virtual Rectangle BoundingBox
        {
            get
            {
                return new Rectangle((int)(this.pos.X - this.center.X), (int)(this.pos.Y - this.center.Y), this.texture.Width, this.texture.Height);
            }
        }

        /// <summary>
        /// Propriété de la position du sprite.
        /// </summary>
        public Vector2 Position { 
            get
            {
                return this.pos;
            }
            set
            {
                this.pos = value;
            }
        }

        public Vector2 Center
        {
            get
            {
                return this.center;
            }
        }

        public Texture2D Texture
        {
            get
            {
                return this.texture;
            }
        }
        #endregion

        #region Constructeur
        /// <summary>
        /// Constructeur, avec la texture passée en argument.
        /// </summary>
        /// <param name="texture">La texture à utiliser.</param>
        public Sprite(Texture2D texture)
        {
            this.texture = texture;
            this.center = new Vector2(texture.Width / 2, texture.Height / 2);
        }
        #endregion

        #region Méthodes
        /// <summary>
        /// Affiche ce sprite à l'écran.
        /// </summary>
        /// <param name="spriteBatch">Le spriteBatch duquel est appelé cette méthode</param>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(this.texture, this.pos, null, Color.White, 0, this.center, 1, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Déplace ce sprite de la valeur spécifié selon l'axe X.
        /// </summary>
        /// <param name="offsetX">
        /// La valeur selon X à utiliser pour modifier la position.
        /// </param>
        public virtual void Move(float offsetX)
        {
            this.pos.X += offsetX;
        }

        /// <summary>
        /// Déplace ce sprite de la valeur spécifié selon l'axe Y.
        /// </summary>
        /// <param name="offsetY">
        /// La valeur selon Y à utiliser pour modifier la position.
        /// </param>
        public virtual void Scroll(float offsetY)
        {
            this.pos.Y += offsetY;
        }
        #endregion
    }
}
