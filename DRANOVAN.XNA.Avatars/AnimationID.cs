/*
 * Avatar animation identifiers with explicit values. Values 0 to 13 are the ones
 * StockAvatarAnimator maps built-in presets onto, and 14 onward name the additional custom clips.
 */
namespace DRANOVAN.XNA.Avatars
{
    public enum AnimationID
    {
        /// <summary>
        /// AvatarAnimationCollection holds at most one animator per ID, so each value is one slot
        /// in an avatar's playing list.
        /// </summary>
        Stand=0,
        Clap=1,
        Wave=2,
        Celebrate=3,
        Idle0=4,
        Idle1=5,
        Idle2=6,
        Idle3=7,
        Angry=8,
        Confused=9,
        Laugh=10,
        Cry=11,
        Shocked=12,
        Yawn=13,

        //CUSTOM

        Walking=14,
        Running=15,
        WalkingBackwards=16,
        RunningBackwards=17,

        Faint=18,
        Fall=19,
        Getup=20,
        
        HoldGun=21,
        StrafeLeft=22,
        StrafeRight=23,
        Throw=24,

        SwimUnderWater=25,
        SwimFreeStyle=26,

        SitIdle=27,
        StandToSit=28,
        SitToStand=29,
        SitStretch=30,
        SitYawn=31,

        GetInBed=32,
        GetOutOfBed=33,

        Win1=34,
        Win2=35,
        Win3=36,
        Win4=37,
        Defeat1=38,
        Defeat2=39,
        Defeat5=40,
        Defeat6=41
    }
}
