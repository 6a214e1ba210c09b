using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The frames an ID photo card graphic is made of.
    /// </summary>
    public class IDPhotoCardGraphicInfo
    {
        public IDPhotoCardGraphicInfo()
        {
            Frames = new List<IDPhotoCardGraphicInfoFrame>();
        }

        public List<IDPhotoCardGraphicInfoFrame> Frames { get; set; }
    }
}
