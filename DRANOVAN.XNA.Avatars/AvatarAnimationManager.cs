/*
 * Pools avatar animators per animation ID and per gender so that playing an animation can reuse an
 * instance instead of constructing one. Load reads a fixed list of custom clip data through the
 * ContentManager and passes it to the private constructor. The constructor sizes two arrays of
 * queues by the AnimationID count and seeds each slot it covers with one animator built by
 * LoadAnimation. GetAnimation dequeues from the matching queue under a lock on that queue and
 * falls back to LoadAnimation when the queue is empty; RecycleAnimation puts an animator back into
 * the queue picked by its own IsMale and AnimationID. LoadAnimation maps each ID to either a stock
 * preset or a CustomAvatarAnimator over one of the loaded clips, and LoadAnim separately parses a
 * binary clip file into key frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace DRANOVAN.XNA.Avatars
{
    /// <summary>
    /// Manages animation data used for Normal avatars.
    /// </summary>
    public class AvatarAnimationManager
    {
        #region Fields
        /// <summary>
        /// Clip data in the order Load adds it. LoadAnimation reads entries by casting an
        /// AnimDataIndex member to int, so position k here must hold the clip for the k-th
        /// AnimDataIndex member. Load adds 21 clips, matching Walk through Defeat6, and the members
        /// after Defeat6 have no entry in this list.
        /// </summary>
        private IList<CustomAvatarAnimationData> _animDatas;
        /// <summary>
        /// Positions into _animDatas. Only the order of the members matters, since each value is
        /// used as a list index. Inserting a member before Defeat6 shifts every later index and
        /// must be mirrored by the Add order in Load.
        /// </summary>
        enum AnimDataIndex
        {
            Walk,
            Run,
            Faint,
            HoldGun,
            StrafeLeft,
            StrafeRight,
            Throw,
            SwimUnderWater,
            SwimFreestyle,
            SitIdle,
            Sitting,
            StandToSit,
            GetInBed,
            Win1,
            Win2,
            Win3,
            Win4,
            Defeat1,
            Defeat2,
            Defeat5,
            Defeat6,
            Celebrate,
            Clap,
            FemaleAngry,
            FemaleConfused,
            FemaleCry,
            FemaleIdleCheckNails,
            FemaleIdleFixShoe,
            FemaleIdleLookAround,
            FemaleIdleShiftWeight,
            FemaleLaugh,
            FemaleShocked,
            FemaleYawn,
            MaleAngry,
            MaleConfused,
            MaleCry,
            MaleIdleCheckHand,
            MaleIdleLookAround,
            MaleIdleShiftWeight,
            MaleIdleStretch,
            MaleLaugh,
            MaleSurprised,
            MaleYawn,
            Stand0,
            Stand1,
            Stand2,
            Stand3,
            Stand4,
            Stand5,
            Stand6,
            Stand7,
            Wave
        }

        /// <summary>
        /// Pools of ready animators indexed by (int)AnimationID, one array per gender. For IDs with
        /// no gender-specific variant, both arrays point at the same Queue instance, so either
        /// gender draws from and returns to one pool. Slots the constructor does not fill stay
        /// null.
        /// </summary>
        private Queue<AvatarAnimator>[] maleQueues;
        private Queue<AvatarAnimator>[] femaleQueues;
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds the manager from compiled content. Each Add must stay at the position of its
        /// AnimDataIndex member (Walk is 0, Run 1, up to Defeat6 at 20), because LoadAnimation
        /// looks clips up by that index, not by asset name. A missing asset makes content.Load
        /// throw, and no manager is created.
        /// </summary>
        public static AvatarAnimationManager Load(ContentManager content)
        {
            List<CustomAvatarAnimationData> animDatas = new List<CustomAvatarAnimationData>();
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Walk"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Run"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Faint"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\HoldGun"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Strafe Left"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Strafe Right"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Throw"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Swim Underwater"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Swim Freestyle"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Sit Idle"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Sitting"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\StandToSit"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\GetInBed"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Win1"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Win2"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Win3"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Win4"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Defeat1"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Defeat2"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Defeat5"));
            animDatas.Add(content.Load<CustomAvatarAnimationData>(@"Avatars\Animation\Defeat6"));
            // The list is handed over, not copied; the manager keeps this instance as _animDatas.
            return new AvatarAnimationManager(animDatas);

        }

        /// <summary>
        /// Parses a clip from a raw binary file rather than through the content pipeline. The
        /// layout is a length-prefixed string name, an Int64 duration in ticks and an Int32
        /// key-frame count. Then, for each frame, come an Int64 time, an Int32 bone count and that
        /// many 4x4 matrices of 16 Singles in row order M11 to M44. A truncated file makes a
        /// BinaryReader call throw EndOfStreamException, and the using block still closes the
        /// stream.
        /// </summary>
        private static CustomAvatarAnimationData LoadAnim(string fileName)
        {
            using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // BinaryReader reads little-endian primitives from the stream that the using block
                // owns and closes.
                BinaryReader reader = new BinaryReader(stream);
                string animationClipName = reader.ReadString();
                // The duration is taken as stored, with no scaling, unlike the per-frame times
                // read below.
                TimeSpan animationClipDuration = TimeSpan.FromTicks(reader.ReadInt64());
                List<AvatarKeyFrame> keyFrames = new List<AvatarKeyFrame>();
                int keyFrameCount = reader.ReadInt32();
                // Holds the last stored matrix per bone, indexed by bone position j. Its length
                // comes from Avatar.ParentBones.Count, so a frame whose boneCount exceeds that
                // count throws IndexOutOfRangeException when this array is indexed.
                Matrix[] previousMatrix = new Matrix[Avatar.ParentBones.Count];

                for (int i = 0; i < keyFrameCount; i++)
                {
                    // Each stored frame time is multiplied by 6 before it becomes ticks. For
                    // example, a stored 100000 becomes 600000 ticks, which is 0.06 seconds.
                    TimeSpan time = TimeSpan.FromTicks(reader.ReadInt64() * 6);
                    // The bone count is read per frame, so frames may list different numbers of
                    // bones. The index j serves both as the array slot and as the bone index
                    // passed to AvatarKeyFrame.
                    int boneCount = reader.ReadInt32();
                    for (int j = 0; j < boneCount; j++)
                    {
                        Matrix matr;
                        matr.M11 = reader.ReadSingle();
                        matr.M12 = reader.ReadSingle();
                        matr.M13 = reader.ReadSingle();
                        matr.M14 = reader.ReadSingle();
                        matr.M21 = reader.ReadSingle();
                        matr.M22 = reader.ReadSingle();
                        matr.M23 = reader.ReadSingle();
                        matr.M24 = reader.ReadSingle();
                        matr.M31 = reader.ReadSingle();
                        matr.M32 = reader.ReadSingle();
                        matr.M33 = reader.ReadSingle();
                        matr.M34 = reader.ReadSingle();
                        matr.M41 = reader.ReadSingle();
                        matr.M42 = reader.ReadSingle();
                        matr.M43 = reader.ReadSingle();
                        matr.M44 = reader.ReadSingle();

                        // Do not store key frame information for a bone whose
                        // matrix has not changed.
                        if (i > 0 && matr == previousMatrix[j])
                            continue;

                        // Frame 0 always stores every bone, because the i > 0 test skips the
                        // comparison against the zero-initialised array, so even an all-zero first
                        // matrix is recorded. Example: if bone 3 has the same matrix in frames 0
                        // to 4 and a new one in frame 5, it gets key frames only at frames 0 and
                        // 5.
                        previousMatrix[j] = matr;

                        // Create the key frame
                        AvatarKeyFrame keyFrame = new AvatarKeyFrame(j, time, matr);
                        // Key frames are appended in file order, grouped by frame and then by
                        // bone, so the list is sorted by time only if the stored frame times
                        // increase.
                        keyFrames.Add(keyFrame);
                    }

                }



                // The clip is built from the header name, the unscaled header duration and the
                // sparse key-frame list.
                return new CustomAvatarAnimationData(animationClipName, animationClipDuration, keyFrames);
            }
        }

        /// <summary>
        /// Sizes both queue arrays and pre-creates one animator per covered ID, so the first
        /// GetAnimation for that ID dequeues instead of constructing. Indexing by (int)AnimationID
        /// requires the enum values to run from 0 without gaps.
        /// </summary>
        private AvatarAnimationManager(IList<CustomAvatarAnimationData> animDatas)
        {
            // _animDatas must be set before any LoadAnimation call below, since the custom cases
            // read from it.
            this._animDatas = animDatas;

            // The array length is the number of AnimationID members, counted through
            // Enum.GetValues. A member whose value is at or above that count would fall outside
            // the array.
            maleQueues = new Queue<AvatarAnimator>[Enum.GetValues(typeof(AnimationID)).Length];
            // In each chained assignment below, one Queue is stored in both arrays and seeded with
            // an animator built with male set to true. A female request for that ID can therefore
            // receive an instance created for a male avatar, and animators of either gender
            // recycled for that ID land in the same queue.
            femaleQueues = new Queue<AvatarAnimator>[Enum.GetValues(typeof(AnimationID)).Length];

            // Idle
            femaleQueues[(int)AnimationID.Stand] = maleQueues[(int)AnimationID.Stand]
                        = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.Stand,true)
                });
            //Clap
            femaleQueues[(int)AnimationID.Clap] = maleQueues[(int)AnimationID.Clap]
                        = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.Clap,true)
                });

            //Wave
            femaleQueues[(int)AnimationID.Wave] = maleQueues[(int)AnimationID.Wave]
                        = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.Wave,true)
                });
            //Celebrate
            femaleQueues[(int)AnimationID.Celebrate] = maleQueues[(int)AnimationID.Celebrate]
                        = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.Celebrate,true)
                });

            #region HoldGun
            //HoldedGun
            femaleQueues[(int)AnimationID.HoldGun] = maleQueues[(int)AnimationID.HoldGun]
                        = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.HoldGun,true)
                });
            #endregion
            #region Walking
            //Walking
            femaleQueues[(int)AnimationID.Walking] = maleQueues[(int)AnimationID.Walking]
                        = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.Walking,true)
                });
            #endregion
            #region Running
            //Running
            femaleQueues[(int)AnimationID.Running] = maleQueues[(int)AnimationID.Running]
                        = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.Running,true)
                 
                });
            #endregion
            #region WalkingBackwards
            //WalkingBackwards
            femaleQueues[(int)AnimationID.WalkingBackwards] = maleQueues[(int)AnimationID.WalkingBackwards]
                 = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.WalkingBackwards,true)
                 
                });
            #endregion
            #region RunningBackwards
            //RunningBackwards
            femaleQueues[(int)AnimationID.RunningBackwards] = maleQueues[(int)AnimationID.RunningBackwards]
                 = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.RunningBackwards,true)
                 
                });
            #endregion
            #region Faint
            //Faint
            femaleQueues[(int)AnimationID.Faint] = maleQueues[(int)AnimationID.Faint]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation( AnimationID.Faint,true)
                });
            #endregion
            #region Falling
            //Falling
            femaleQueues[(int)AnimationID.Fall] = maleQueues[(int)AnimationID.Fall]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation( AnimationID.Fall,true)
                });
            #endregion
            #region Getup
            //Getup
            femaleQueues[(int)AnimationID.Getup] = maleQueues[(int)AnimationID.Getup]
                  = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.Getup,true)
                });
            #endregion

            #region Idles
            //Idles
            //Idle0
            maleQueues[(int)AnimationID.Idle0] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle0, true) });
            maleQueues[(int)AnimationID.Idle1] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle1, true) });
            maleQueues[(int)AnimationID.Idle2] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle2, true) });
            maleQueues[(int)AnimationID.Idle3] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle3, true) });

            // Idle poses have gender-specific presets, so the two arrays get separate queues. Each
            // is seeded with an animator built for its own gender: male true above, false here.
            femaleQueues[(int)AnimationID.Idle0] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle0, false) });
            femaleQueues[(int)AnimationID.Idle1] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle1, false) });
            femaleQueues[(int)AnimationID.Idle2] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle2, false) });
            femaleQueues[(int)AnimationID.Idle3] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Idle3, false) });
            #endregion

            #region Expresssions
            //Angry
            maleQueues[(int)AnimationID.Angry] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Angry, true) });
            // Expressions are also split per gender. LoadAnimation picks a Male or Female preset
            // from the male flag, so these queues are not shared between the arrays.
            femaleQueues[(int)AnimationID.Angry] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Angry, false) });
            //Confused
            maleQueues[(int)AnimationID.Confused] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Confused, true) });
            femaleQueues[(int)AnimationID.Confused] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Confused, false) });
            //Laugh
            maleQueues[(int)AnimationID.Laugh] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Laugh, true) });
            femaleQueues[(int)AnimationID.Laugh] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Laugh, false) });
            //Cry
            maleQueues[(int)AnimationID.Cry] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Cry, true) });
            femaleQueues[(int)AnimationID.Cry] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Cry, false) });
            //Shocked
            maleQueues[(int)AnimationID.Shocked] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Shocked, true) });
            femaleQueues[(int)AnimationID.Shocked] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Shocked, false) });
            //Yawn
            maleQueues[(int)AnimationID.Yawn] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Yawn, true) });
            femaleQueues[(int)AnimationID.Yawn] = new Queue<AvatarAnimator>(new AvatarAnimator[] { LoadAnimation(AnimationID.Yawn, false) });
            #endregion


            #region Throw
            //Throw
            femaleQueues[(int)AnimationID.Throw] = maleQueues[(int)AnimationID.Throw]
                    = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.Throw, true)
                             });
            #endregion
            #region SwimUnderWater
            //SwimUnderWater
            femaleQueues[(int)AnimationID.SwimUnderWater] = maleQueues[(int)AnimationID.SwimUnderWater]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.SwimUnderWater, true)
                });
            #endregion
            #region SwimFreeStyle
            //SwimFreeStyle
            femaleQueues[(int)AnimationID.SwimFreeStyle] = maleQueues[(int)AnimationID.SwimFreeStyle]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.SwimFreeStyle, true)
                });
            #endregion
            //StrafeLeft
            femaleQueues[(int)AnimationID.StrafeLeft] = maleQueues[(int)AnimationID.StrafeLeft]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.StrafeLeft, true)
                });
            #region StrafeRight
            //StrafeRight
            femaleQueues[(int)AnimationID.StrafeRight] = maleQueues[(int)AnimationID.StrafeRight]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.StrafeRight, true)
                });
            #endregion
            #region SitIdle
            //SitIdle
            femaleQueues[(int)AnimationID.SitIdle] = maleQueues[(int)AnimationID.SitIdle]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.SitIdle, true)
                });
            #endregion
            #region Sit
            //SitToStand
            femaleQueues[(int)AnimationID.SitToStand] = maleQueues[(int)AnimationID.SitToStand]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.SitToStand, true)
                });
            //StandToSit
            femaleQueues[(int)AnimationID.StandToSit] = maleQueues[(int)AnimationID.StandToSit]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.StandToSit, true)
                });

            //SitYawn
            femaleQueues[(int)AnimationID.SitYawn] = maleQueues[(int)AnimationID.SitYawn]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.SitYawn, true)
                });

            //SitStretch
            femaleQueues[(int)AnimationID.SitStretch] = maleQueues[(int)AnimationID.SitStretch]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.SitStretch, true)
                });



            #endregion

            #region InBedSit
            //InBedSit
            femaleQueues[(int)AnimationID.GetInBed] = maleQueues[(int)AnimationID.GetInBed]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.GetInBed, true)
                });
            
            //OutOfBedSit
            femaleQueues[(int)AnimationID.GetOutOfBed] = maleQueues[(int)AnimationID.GetOutOfBed]
                = new Queue<AvatarAnimator>(new AvatarAnimator[] {   
                    LoadAnimation(AnimationID.GetOutOfBed, true)
                });
            #endregion

            #region Win/Defeat
            // Seeds Win1 through Defeat6 by incrementing the enum. This relies on those
            // AnimationID members being contiguous; any other member whose value lay between them
            // would reach LoadAnimation's default branch and throw ApplicationException.
            for (AnimationID id = AnimationID.Win1; id <= AnimationID.Defeat6; id++)
            {
                // Both genders share one queue per win or defeat ID, as with the other custom
                // clips.
                femaleQueues[(int)id] = maleQueues[(int)id]
                    = new Queue<AvatarAnimator>(new AvatarAnimator[] {
                    LoadAnimation(id, true)
                });
            }
            #endregion
        }

        /// <summary>
        /// Hands out a pooled animator for the ID and gender, or builds a new one when the pool is
        /// empty. The caller takes ownership, and returning the animator through RecycleAnimation
        /// makes it available to the next request. Example: two back-to-back requests for Clap with
        /// no recycling in between get the seeded instance and then a newly constructed one.
        /// </summary>
        public AvatarAnimator GetAnimation(AnimationID id, bool male)
        {
            Queue<AvatarAnimator>[] animations = male ? maleQueues : femaleQueues;
            // If the constructor left this ID's slot null, the lock below throws
            // ArgumentNullException.
            Queue<AvatarAnimator> queue = animations[(int)id];
            // Locking the queue itself keeps Dequeue from overlapping RecycleAnimation's Enqueue
            // on the same pool. IDs shared between genders share this lock because they share the
            // queue.
            lock (queue)
            {
                if (queue.Count > 0)
                    return queue.Dequeue();

            }
            // Construction happens outside the lock, so concurrent callers on an empty pool each
            // build their own animator. The queue does not grow until those animators are
            // recycled.
            return LoadAnimation(id, male);
        }

        /// <summary>
        /// Factory behind both the constructor's seeding and GetAnimation's fallback. Stock IDs map
        /// to an AvatarAnimationPreset, and custom IDs wrap a clip from _animDatas chosen by
        /// AnimDataIndex. Several IDs reuse one clip and differ from each other only in the ID and
        /// the trailing arguments.
        /// </summary>
        private AvatarAnimator LoadAnimation(AnimationID id, bool male)
        {
            switch (id)
            {
                // Stand uses preset Stand0 for both genders. Its last argument is true, as for the
                // idles, while Clap, Wave and Celebrate pass false.
                case AnimationID.Stand:
                    return new StockAvatarAnimator(AvatarAnimationPreset.Stand0, male, true);
                case AnimationID.Clap:
                    return new StockAvatarAnimator(AvatarAnimationPreset.Clap, male, false);
                case AnimationID.Wave:
                    return new StockAvatarAnimator(AvatarAnimationPreset.Wave, male, false);
                case AnimationID.Celebrate:
                    return new StockAvatarAnimator(AvatarAnimationPreset.Celebrate, male, false);
                case AnimationID.Walking:
                    // Walking and Running pass true as the fourth argument. The backwards IDs
                    // below reuse the same Walk and Run clips and differ in the ID and in the last
                    // argument being true.
                    return new CustomAvatarAnimator(AnimationID.Walking, _animDatas[(int)AnimDataIndex.Walk], male, true, false);
                case AnimationID.Running:
                    return new CustomAvatarAnimator(AnimationID.Running, _animDatas[(int)AnimDataIndex.Run], male, true, false);
                case AnimationID.WalkingBackwards:
                    return new CustomAvatarAnimator(AnimationID.WalkingBackwards, _animDatas[(int)AnimDataIndex.Walk], male, true, true);
                case AnimationID.RunningBackwards:
                    return new CustomAvatarAnimator(AnimationID.RunningBackwards, _animDatas[(int)AnimDataIndex.Run], male, true, true);
                case AnimationID.Faint:
                    return new CustomAvatarAnimator(AnimationID.Faint, _animDatas[(int)AnimDataIndex.Faint], male, false, false);
                case AnimationID.Fall:
                    // Fall and Getup both reuse the Faint clip through the overload that takes a
                    // TimeSpan. Fall passes 0.5 seconds and false, and Getup passes zero and true.
                    return new CustomAvatarAnimator(AnimationID.Fall, _animDatas[(int)AnimDataIndex.Faint], male, false, TimeSpan.FromSeconds(0.5), false);
                case AnimationID.Getup:
                    return new CustomAvatarAnimator(AnimationID.Getup, _animDatas[(int)AnimDataIndex.Faint], male, false, TimeSpan.FromSeconds(0), true);
                case AnimationID.HoldGun:
                    // HoldGun is the only custom animator here given an explicit bone list,
                    // ShoulderRight and ElbowRight, through SetInfluncedBones before it is
                    // returned.
                    var animator = new CustomAvatarAnimator(AnimationID.HoldGun, _animDatas[(int)AnimDataIndex.HoldGun], male, true, false);
                    animator.SetInfluncedBones(new AvatarBone[] { AvatarBone.ShoulderRight, AvatarBone.ElbowRight });
                    return animator;
                case AnimationID.StrafeLeft:
                    return new CustomAvatarAnimator(AnimationID.StrafeLeft, _animDatas[(int)AnimDataIndex.StrafeLeft], male, true, false);
                case AnimationID.StrafeRight:
                    return new CustomAvatarAnimator(AnimationID.StrafeRight, _animDatas[(int)AnimDataIndex.StrafeRight], male, true, false);
                case AnimationID.Throw:
                    return new CustomAvatarAnimator(AnimationID.Throw, _animDatas[(int)AnimDataIndex.Throw], male, false, false);
                case AnimationID.SwimUnderWater:
                    return new CustomAvatarAnimator(AnimationID.SwimUnderWater, _animDatas[(int)AnimDataIndex.SwimUnderWater], male, true, false);
                case AnimationID.SwimFreeStyle:
                    return new CustomAvatarAnimator(AnimationID.SwimFreeStyle, _animDatas[(int)AnimDataIndex.SwimFreestyle], male, true, false);
                case AnimationID.SitIdle:
                    // SitIdle reads the Sitting clip, not the clip at AnimDataIndex.SitIdle.
                    return new CustomAvatarAnimator(AnimationID.SitIdle, _animDatas[(int)AnimDataIndex.Sitting], male, true, false);
                case AnimationID.StandToSit:
                    return new CustomAvatarAnimator(AnimationID.StandToSit, _animDatas[(int)AnimDataIndex.StandToSit], male, false, false);
                case AnimationID.SitToStand:
                    // SitToStand and GetOutOfBed reuse the StandToSit and GetInBed clips
                    // respectively, with the last argument true instead of false.
                    return new CustomAvatarAnimator(AnimationID.SitToStand, _animDatas[(int)AnimDataIndex.StandToSit], male, false, true);
                case AnimationID.GetInBed:
                    return new CustomAvatarAnimator(AnimationID.GetInBed, _animDatas[(int)AnimDataIndex.GetInBed], male, false, false);
                case AnimationID.GetOutOfBed:
                    return new CustomAvatarAnimator(AnimationID.GetOutOfBed, _animDatas[(int)AnimDataIndex.GetInBed], male, false, true);
                case AnimationID.Win1:
                case AnimationID.Win2:
                case AnimationID.Win3:
                case AnimationID.Win4:
                case AnimationID.Defeat1:
                case AnimationID.Defeat2:
                case AnimationID.Defeat5:
                case AnimationID.Defeat6:
                    // Maps a win or defeat ID to its clip by its offset from Win1. Example:
                    // Defeat1 is AnimDataIndex 17 and Win1 is 13, so if Defeat1 sits four members
                    // after Win1 in AnimationID, the index is 13 + 4 = 17. Both enums must list
                    // these eight in the same order with nothing in between.
                    return new CustomAvatarAnimator(id, _animDatas[(int)AnimDataIndex.Win1 + (id - AnimationID.Win1)], male, false, false);
                case AnimationID.SitYawn:
                    AvatarAnimator yawn;
                    // SitYawn chooses a gender-specific yawn preset, uses the overload that takes
                    // the AnimationID, and passes BackLower to SetInfluncedBones.
                    if (male)
                        yawn = new StockAvatarAnimator(AnimationID.SitYawn, AvatarAnimationPreset.MaleYawn, male, false);
                    else
                        yawn = new StockAvatarAnimator(AnimationID.SitYawn, AvatarAnimationPreset.FemaleYawn, male, false);
                    yawn.SetInfluncedBones(new AvatarBone[] { AvatarBone.BackLower });
                    return yawn;
                case AnimationID.SitStretch:
                    // SitStretch uses the MaleIdleStretch preset for both genders, passing the
                    // male flag through, with BackLower as its bone list.
                    var sitStrech = new StockAvatarAnimator(AnimationID.SitStretch, AvatarAnimationPreset.MaleIdleStretch, male, false);
                    sitStrech.SetInfluncedBones(new AvatarBone[] { AvatarBone.BackLower });
                    return sitStrech;

                // Only the idles and expressions get past the cases above. They need a per-gender
                // preset choice, so the male flag selects one of two inner switches.
                default:
                    if (male)
                    {
                        switch (id)
                        {
                            // Example: Idle0 yields MaleIdleStretch here and FemaleIdleCheckNails
                            // in the female branch. The four idles pass true as the last argument,
                            // and the six expressions pass false.
                            case AnimationID.Idle0:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleIdleStretch, male, true);
                            case AnimationID.Idle1:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleIdleLookAround, male, true);
                            case AnimationID.Idle2:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleIdleShiftWeight, male, true);
                            case AnimationID.Idle3:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleIdleCheckHand, male, true);
                            case AnimationID.Angry:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleAngry, male, false);
                            case AnimationID.Confused:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleConfused, male, false);
                            case AnimationID.Laugh:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleLaugh, male, false);
                            case AnimationID.Cry:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleCry, male, false);
                            case AnimationID.Shocked:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleSurprised, male, false);
                            case AnimationID.Yawn:
                                return new StockAvatarAnimator(AvatarAnimationPreset.MaleYawn, male, false);
                        }
                    }
                    else
                    {
                        switch (id)
                        {
                            case AnimationID.Idle0:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleIdleCheckNails, male, true);
                            case AnimationID.Idle1:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleIdleLookAround, male, true);
                            case AnimationID.Idle2:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleIdleShiftWeight, male, true);
                            case AnimationID.Idle3:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleIdleFixShoe, male, true);
                            case AnimationID.Angry:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleAngry, male, false);
                            case AnimationID.Confused:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleConfused, male, false);
                            case AnimationID.Laugh:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleLaugh, male, false);
                            case AnimationID.Cry:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleCry, male, false);
                            case AnimationID.Shocked:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleShocked, male, false);
                            case AnimationID.Yawn:
                                return new StockAvatarAnimator(AvatarAnimationPreset.FemaleYawn, male, false);
                        }
                    }
                    // Reached by any ID that none of the switches above handle, for either gender,
                    // after the inner switch falls through.
                    throw new ApplicationException("Unhandled Animation");

            }
        }

        /// <summary>
        /// Returns an animator to the pool chosen by its own IsMale and AnimationID, not by what
        /// was requested. No check is made that the instance is already queued. Each animator must
        /// therefore be recycled only once per GetAnimation; otherwise two later callers receive
        /// the same object.
        /// </summary>
        public void RecycleAnimation(AvatarAnimator animation)
        {
            Queue<AvatarAnimator>[] queues = animation.IsMale ? maleQueues : femaleQueues;
            var queue = queues[(int)animation.AnimationID];
            // Uses the same per-queue lock as GetAnimation, so Enqueue and Dequeue on one pool
            // never overlap.
            lock (queue)
            {
                queue.Enqueue(animation);
            }

        }
        #endregion

    }
}
