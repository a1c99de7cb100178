/*
 * Loads a left and a right layout image for each position ID from the assembly's embedded PNG
 * resources once, when the class is first used, and serves them by case-insensitive lookup. Both
 * getters upper-case the requested ID because the dictionaries are keyed by upper-cased IDs, and
 * they return null for any ID that has no loaded image.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    /// <summary>
    /// Contains the images that should be displayed when the measurement module cycles through tests.
    /// </summary>
    public class MeasurementLayoutImages
    {
        /// <summary>
        /// Keyed by upper-cased position ID and filled only by the static constructor.
        /// </summary>
        static readonly IDictionary<string, Image> leftPictures = new Dictionary<string, Image>();
        static readonly IDictionary<string, Image> rightPictures = new Dictionary<string, Image>();

        static MeasurementLayoutImages()
        {
            var positionIDs = Constants.getPositionIDs();
            leftPictures = new Dictionary<string, Image>();
            rightPictures = new Dictionary<string, Image>();

            Assembly current = Assembly.GetExecutingAssembly();
            // Each resource name is built from the upper-cased ID plus an L or R suffix, so every
            // listed position needs both PNGs embedded under that name pattern.
            foreach (var tmp in positionIDs)
            {
                var position=tmp.ToString().ToUpper();
                Image image;
                image = Image.FromStream(
                        current.GetManifestResourceStream("Daltalix.Measurement.Plugins.NSA_SAC.graphics." + position + ".ant." + "L" + ".png"));
                leftPictures.Add(position.ToUpper(),image);

                image = Image.FromStream(
                        current.GetManifestResourceStream("Daltalix.Measurement.Plugins.NSA_SAC.graphics." + position + ".ant." + "R" + ".png"));
                rightPictures.Add(position,image);
            }
            
        }

        /// <summary>
        /// Returns a picture that represents the left hand side DUT
        /// </summary>
        public static Image GetLeftPictureForPosition(string posID)
        {
            // ToUpper throws on a null posID, so callers must always pass an ID.
            posID = posID.ToUpper();
            if (leftPictures.ContainsKey(posID))
                return leftPictures[posID];
            else return null;
        }

        /// <summary>
        /// Returns a picture that represends the right hand side DUT
        /// </summary>
        public static Image GetRightPictureForPosition(string posID)
        {
            posID = posID.ToUpper();
            if (rightPictures.ContainsKey(posID))
                return rightPictures[posID];
            else return null;
        }

    }
}
