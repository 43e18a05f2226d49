/*
 * Checks quarter-turn rotation: Left steps the angle down 90 degrees and Right steps it up,
 * wrapping at both ends.
 */
using RenvaRen.Data;
using RenvaRen.Data.Photo;
using Xunit;

namespace RenvaRen.Tests
{
    public class PhotoDataTests
    {
        [Fact]
        public void RotateStepsAQuarterTurnEachWayAndWrapsAround()
        {
            var photo = new PhotoData("/photos/1.jpg");

            photo.AddRotate(eRotateOrientation.Left);
            Assert.Equal(eRotationAngle.Degree270, photo.Angle);
            photo.AddRotate(eRotateOrientation.Left);
            Assert.Equal(eRotationAngle.Degree180, photo.Angle);

            photo.AddRotate(eRotateOrientation.Right);
            photo.AddRotate(eRotateOrientation.Right);
            // Trace: from 180, two Right steps give 270 and then wrap to 0.
            Assert.Equal(eRotationAngle.Degree0, photo.Angle);
            photo.AddRotate(eRotateOrientation.Right);
            Assert.Equal(eRotationAngle.Degree90, photo.Angle);
        }
    }
}
