using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SelsaRo.U8.Framework.LoginControlLib.ComboBoxControls
{
    #region ImageCombo
    /// <summary>
    /// A combo box that draws each ImageComboItem with its image from ImageList before its text.
    /// </summary>
    public class ImageCombo : ComboBox
    {
        public ImageCombo()
        {
            this.DrawMode = DrawMode.OwnerDrawFixed;
        }

        public ImageCombo(IContainer container) : this()
        {
            container.Add(this);
        }

        public ImageList ImageList { get; set; }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                int x = e.Bounds.Left;
                ImageComboItem item = this.Items[e.Index] as ImageComboItem;
                if (item != null && this.ImageList != null && item.ImageIndex >= 0 && item.ImageIndex < this.ImageList.Images.Count)
                {
                    this.ImageList.Draw(e.Graphics, x, e.Bounds.Top + (e.Bounds.Height - this.ImageList.ImageSize.Height) / 2, item.ImageIndex);
                    x += this.ImageList.ImageSize.Width + 2;
                }
                TextRenderer.DrawText(e.Graphics, this.Items[e.Index].ToString(), e.Font, new Point(x, e.Bounds.Top), e.ForeColor);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }

    public class ImageComboItem
    {
        public ImageComboItem(string text, int imageIndex)
        {
            Text = text;
            ImageIndex = imageIndex;
        }

        public string Text { get; set; }

        public int ImageIndex { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
    #endregion
}
