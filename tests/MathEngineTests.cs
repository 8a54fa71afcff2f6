using Microsoft.Xna.Framework;
using VallaDor.Collision;
using VallaDor.Math;
using VallaDor.Objects.Components;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The engine's own collision and rotation math that movement and physics rest on, run on the
    /// XNA stand-in's math types.
    /// </summary>
    public class MathEngineTests
    {
        private static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
        {
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void QuatUtils_AxesEulerAnglesAndLookAt_FollowXnaConventions()
        {
            // Yaw turns about +Y and forward is -Z, so a quarter turn left faces -X.
            Vector3 forward, right, up;
            QuatUtils.GetAxes(Quaternion.CreateFromYawPitchRoll(MathHelper.PiOver2, 0f, 0f), out forward, out right, out up);
            AssertNear(-Vector3.Right, forward);
            AssertNear(Vector3.Forward, right);
            AssertNear(Vector3.Up, up);

            float yaw, pitch, roll;
            QuatUtils.GetEulerAngles(Quaternion.CreateFromYawPitchRoll(0.7f, -0.4f, 0.25f), out yaw, out pitch, out roll);
            Assert.Equal(0.7f, yaw, 4);
            Assert.Equal(-0.4f, pitch, 4);
            Assert.Equal(0.25f, roll, 4);

            // The player camera faces its target.
            Vector3 target = new Vector3(3f, 4f, -12f);
            AssertNear(Vector3.Normalize(target), QuatUtils.GetVectorBaseForward(QuatUtils.LookAt(Vector3.Zero, target)));
        }

        [Fact]
        public void FindBoxBoxIntersection_BoxFallingOntoFloor_HitsAtContactTimeWithUpwardNormal()
        {
            OBox floor = new OBox();
            floor.HalfForwardExtent = 5f;
            floor.HalfRightExtent = 5f;
            floor.HalfUpExtent = 1f;

            OBox box = new OBox();
            box.Center = new Vector3(0f, 10f, 0f);
            box.HalfForwardExtent = 1f;
            box.HalfRightExtent = 1f;
            box.HalfUpExtent = 1f;

            // The gap between the faces is 8: moving 20 down, contact comes at 0.4.
            float time;
            Vector3 normal;
            Assert.True(OBox.FindBoxBoxIntersection(box, new Vector3(0f, -20f, 0f), floor, Vector3.Zero, 1f, out time, out normal));
            Assert.Equal(0.4f, time, 4);
            AssertNear(Vector3.Up, normal);

            // Sliding sideways above the floor touches nothing.
            Assert.False(OBox.FindBoxBoxIntersection(box, new Vector3(20f, 0f, 0f), floor, Vector3.Zero, 1f, out time, out normal));
            Assert.Equal(1f, time);
        }

        [Fact]
        public void ConvexPolyhedronFindIntersection_BoxesOverlappingAtTheStart_HitAtTimeZero()
        {
            // Z is up in BuildBox: a 2-unit box sunk half a unit into the top of a floor 2 thick.
            ConvexPolyhedron floor = new ConvexPolyhedron();
            floor.BuildBox(Vector3.Zero, new Vector3(10f, 10f, 2f));
            ConvexPolyhedron box = new ConvexPolyhedron();
            box.BuildBox(new Vector3(0f, 0f, 1.5f), new Vector3(2f, 2f, 2f));

            float tfirst, tlast;
            Vector3 normal;
            Assert.True(ConvexPolyhedron.FindIntersection(box, new Vector3(0f, 0f, -1f), floor, Vector3.Zero, 1f, out tfirst, out tlast, out normal));
            Assert.Equal(0f, tfirst);
        }

        [Fact]
        public void CylinderTraceCylinder_PawnWalkingIntoPawn_StopsAtContactWithNormalTowardsMover()
        {
            // A standing pawn's cylinder at the origin; another, its bottom 100 units to the -X
            // side, walks 100 units towards it. The axes are 64 apart at contact, after 36 units.
            CylinderCollisionComponent standing = new CylinderCollisionComponent();
            standing.CylinderHeight = 128f;
            standing.CylinderRadius = 32f;

            float time;
            Vector3 normal;
            Assert.True(standing.TraceCylinder(new Vector3(-100f, 0f, 0f), 128f, 32f, new Vector3(100f, 0f, 0f), out time, out normal));
            Assert.Equal(0.36f, time, 3);
            AssertNear(-Vector3.Right, normal);
        }
    }
}
