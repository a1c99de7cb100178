/*
 * Loads two layout pictures from embedded resources once, when the type is first used, and maps a
 * position identifier to one of them; every caller receives the same shared Image instances.
 */
using System.Runtime.CompilerServices;
using System.Drawing;

namespace Daltalix.Measurement.Plugins.CableLoss
{
    public class MeasurementLayoutImages
    {
        private static readonly Image mPictureForDirect;
        private static readonly Image mPictureForMeasurement;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static MeasurementLayoutImages()
        {
            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            mPictureForDirect = Image.FromStream(thisExe.GetManifestResourceStream("Daltalix.Measurement.Plugins.CableLoss.graphics.dir.png"));
            mPictureForMeasurement = Image.FromStream(thisExe.GetManifestResourceStream("Daltalix.Measurement.Plugins.CableLoss.graphics.Measurement.png"));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Image GetPictureForPosition(string posID)
        {
            // Any other identifier, including null or an unknown one, falls through to the
            // measurement picture.
            if (posID == Constants.PosID_Direct)
                return mPictureForDirect;
            else
                return mPictureForMeasurement;
        }
    }
}
