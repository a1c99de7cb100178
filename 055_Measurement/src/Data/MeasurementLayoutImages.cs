/*
 * Keeps pictures for measurement positions, keyed by position ID, and saves or loads the whole set
 * through Daltalix.Common.Serialize. Each MeasurementLayoutImages maps a position ID to one
 * PositionPicture, which holds an ordered list of Picture objects and the index of its default
 * picture. Adding a picture to a position always makes it that position's default, and removing a
 * picture shifts the index so it keeps pointing into the list.
 */
namespace Daltalix.Measurement.GUI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    [Serializable]
    public class MeasurementLayoutImages
    {
        private Dictionary<string, PositionPicture> picturesDictionary;

        public MeasurementLayoutImages()
        {
            this.picturesDictionary = new Dictionary<string, PositionPicture>();
        }

        public Dictionary<string, PositionPicture> PicturesDictionary
        {
            get
            {
                return this.picturesDictionary;
            }
            set
            {
                this.picturesDictionary = value;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the stored object is not a
        /// MeasurementLayoutImages.
        /// </summary>
        public static MeasurementLayoutImages LoadFromFile(string fileName)
        {
            return (MeasurementLayoutImages)Daltalix.Common.Serialize.Load(fileName);
        }

        public void SaveToFile(string fileName)
        {
            Daltalix.Common.Serialize.Save(this, fileName);
        }

        /// <summary>
        /// Returns null both for a null ID and for an ID with no entry, so callers need not check
        /// first.
        /// </summary>
        public PositionPicture GetPostionPicture(string positionID)
        {
            if ((positionID != null) && this.picturesDictionary.ContainsKey(positionID))
            {
                return this.picturesDictionary[positionID];
            }
            return null;
        }

        /// <summary>
        /// Returns true when a new position entry was created and false when the image was added to
        /// an existing one; either way the file is loaded with Image.FromFile and becomes the
        /// default. A null positionID makes ContainsKey throw.
        /// </summary>
        public bool SetPositionPicture(string positionID, string fileName)
        {
            if (this.picturesDictionary.ContainsKey(positionID))
            {
                this.picturesDictionary[positionID].AddPicture(Image.FromFile(fileName));
                return false;
            }
            this.picturesDictionary[positionID] = new PositionPicture(positionID, fileName);
            return true;
        }
    }

    [Serializable]
    public class PositionPicture
    {
        /// <summary>
        /// Index into pictures, or -1 when there is no default.
        /// </summary>
        private int defaultPictureIndex = -1;
        private List<Picture> pictures;
        private string positionID;

        public PositionPicture(string positionID, Image picture)
        {
            this.positionID = positionID;
            this.pictures = new List<Picture>();
            if (picture != null)
            {
                this.AddPicture(picture);
            }
        }

        public PositionPicture(string positionID, string pictureFile)
        {
            this.positionID = positionID;
            this.pictures = new List<Picture>();
            if (pictureFile != null)
            {
                this.AddPicture(Image.FromFile(pictureFile));
            }
        }

        public int DefaultPictureIndex
        {
            get
            {
                return this.defaultPictureIndex;
            }
            set
            {
                this.defaultPictureIndex = value;
            }
        }

        public List<Picture> Pictures
        {
            get
            {
                return this.pictures;
            }
            set
            {
                this.pictures = value;
            }
        }

        public string PositionID
        {
            get
            {
                return this.positionID;
            }
            set
            {
                this.positionID = value;
            }
        }

        /// <summary>
        /// Names come from the current count, so after a removal a name can repeat: with Pic_0,
        /// Pic_1 and Pic_2, removing Pic_0 and adding again gives a second Pic_2.
        /// </summary>
        public void AddPicture(Image image)
        {
            string name = "Pic_" + this.pictures.Count;
            this.pictures.Add(new Picture(name, image));
            this.defaultPictureIndex = this.pictures.Count - 1;
        }

        /// <summary>
        /// An index that has fallen out of range is reset to -1 here as well as yielding null.
        /// </summary>
        public Picture GetDefaultPicture()
        {
            if ((this.defaultPictureIndex > -1) && (this.defaultPictureIndex < this.pictures.Count))
            {
                return this.pictures[this.defaultPictureIndex];
            }
            this.defaultPictureIndex = -1;
            return null;
        }

        /// <summary>
        /// Keeps the default pointing at the same picture: with default 2, removing index 0 moves
        /// it to 1. Removing the default itself falls back to the first picture, or -1 once the
        /// list is empty.
        /// </summary>
        public void RemovePicture(Picture image)
        {
            int num = this.pictures.IndexOf(image);
            this.pictures.Remove(image);
            if (num == this.defaultPictureIndex)
            {
                if (this.pictures.Count > 0)
                {
                    this.defaultPictureIndex = 0;
                }
                else
                {
                    this.defaultPictureIndex = -1;
                }
            }
            else if ((num > -1) && (num < this.defaultPictureIndex))
            {
                this.defaultPictureIndex--;
            }
        }
    }

    [Serializable]
    public class Picture
    {
        private string name;
        private Image picture;

        public Picture(string name, Image picture)
        {
            this.name = name;
            this.picture = picture;
        }

        public Image Image
        {
            get
            {
                return this.picture;
            }
            set
            {
                this.picture = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
    }
}
