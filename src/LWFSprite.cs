/*
 * Plays an LWF movie as named frame-range clips. LoadAnimationInfo reads a flags text file into
 * static per-ID tables holding each clip's start frame, frame count and timed events. The Play and
 * Queue methods wrap those ranges in LWFAnimationClip objects on animationQueue. Update takes the
 * next clip whenever none is current and starts it by clip type. It then fires event callbacks,
 * handles loops, one-shot completion and delayed starts, and advances the movie without passing
 * the clip's last frame. Initialize must run before anything plays, and optional tracking data
 * gives a position and rotation per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System;
using LWF;

/// <summary>
/// Static fields in a generic class exist once per closed type, so LWFSprite&lt;A&gt; and
/// LWFSprite&lt;B&gt; keep separate animation caches even for the same flags file.
/// </summary>
public class LWFSprite<T> : LWFObject where T: IConvertible, IFormattable, IComparable
{
    /// <summary>
    /// Inspector switches read once in Awake: load the movie, then either start it (looping over
    /// the whole movie, or once) or stop it; defaultScale becomes a uniform local scale.
    /// </summary>
    public bool loadOnStart = true;
    public bool playOnStart = true;
    public bool loopedOnStart = true;
    public float defaultScale = 1.0f;

    /// <summary>
    /// Resources paths for the movie data, the texture folder and the clip flags file. The folder
    /// is joined to "TrackFlags" with no separator added, and an empty flags path skips clip
    /// loading.
    /// </summary>
    public string animationBytesPath;
    public string animationTextureFolder;
    public string animationFlagsPath;
    /// <summary>
    /// When set, Update does its work only on every other call; time from the skipped calls stays
    /// in accruedDelta and is applied on the next call that runs.
    /// </summary>
    public bool halfFrameRate;
    public bool useAdditionalColor;
    public bool trackObject;
    /// <summary>
    /// Each delegate receives an animation name, except animationEventDelegate, which receives the
    /// event ID from an EVENT row.
    /// </summary>
    public Action<string> animationStartDelegate;
    public Action<string> animationCompleteDelegate;
    public Action<string> animationEventDelegate;

    /// <summary>
    /// Clips waiting to play; Update dequeues the next one only when currentAnimationClip is null.
    /// </summary>
    public Queue<LWFAnimationClip> animationQueue = new Queue<LWFAnimationClip>();

    /// <summary>
    /// Keyed by GetAnimationID(), then by animation name, so every sprite of this closed type with
    /// the same ID shares one parsed table.
    /// </summary>
    protected static Dictionary<string, Dictionary<string, LWFAnimationInfo>> allAnimations = new Dictionary<string, Dictionary<string, LWFAnimationInfo>>();
    /// <summary>
    /// A path is added only after a successful parse, so a failed Resources.Load is tried again by
    /// later sprites.
    /// </summary>
    protected static HashSet<string> allLoadedFlags = new HashSet<string>();
    /// <summary>
    /// Flags files with an "ADDITIONALCOLORS" row.
    /// </summary>
    protected static HashSet<string> additionalColorFlags = new HashSet<string>();

    /// <summary>
    /// Inclusive frame bounds of the last clip started; endFrame keeps its value after that clip
    /// ends.
    /// </summary>
    protected int startFrame, endFrame;
    /// <summary>
    /// Multiplier on elapsed time for playback and for DelayStart counting; 2 plays twice as fast.
    /// </summary>
    protected float playSpeed = 1f;
    /// <summary>
    /// Speed-scaled time collected toward the next whole tick while a DelayStart clip waits.
    /// </summary>
    protected float delayStartTimer = 0f;
    /// <summary>
    /// Time since Update last ran past its early return; it is reset only at the end of such a run.
    /// </summary>
    protected float accruedDelta = 0f;
    protected bool frameSkip = false;
    /// <summary>
    /// Reported by currentAnimation when no clip is current: the last clip started, or "None" after
    /// Stop.
    /// </summary>
    protected string lastClip = "None";

    /// <summary>
    /// Per-frame position and Z rotation in degrees from the TrackFlags file, keyed by movie frame.
    /// </summary>
    protected Dictionary<int, Vector3> trackedItemPositions;
    protected Dictionary<int, Vector3> trackedItemRotations;

    /// <summary>
    /// These read 0 and false until the movie has been loaded.
    /// </summary>
    public int currentFrame { get { return lwf == null ? 0 : lwf.rootMovie.currentFrame; } }
    public bool isPlaying { get { return lwf == null ? false : lwf.rootMovie.playing; } }
    public LWFAnimationClip currentAnimationClip { get; private set; }
    public string defaultAnimation { get; private set; }
    public string currentAnimation
    {
        get
        {
            return currentAnimationClip == null ? lastClip : currentAnimationClip.animInfo.animation;
        }
    }

    /// <summary>
    /// frameSkip starts true so the flip in the first Update clears it and that call runs.
    /// PlayLoopedClip and PlayClipOnce do nothing while lwf is null, so with loadOnStart off
    /// nothing plays here.
    /// </summary>
    protected virtual void Awake()
    {
        if (halfFrameRate)
        {
            frameSkip = true;
        }
        transform.localScale = new Vector3(defaultScale, defaultScale, defaultScale);

        if (loadOnStart)
        {
            Initialize();
        }

        if (playOnStart)
        {
            if (loopedOnStart)
            {   
                PlayLoopedClip();
            }
            else
            {
                PlayClipOnce();
            }
        }
        else
        {
            Stop();
        }
    }

    public override void Update()
    {
        // Time is added before the early return, so frames skipped at half rate still count toward
        // the next advance.
        accruedDelta += Time.deltaTime;
        if (halfFrameRate)
        {
            frameSkip = !frameSkip;
        }

        if (!callUpdate || lwf == null || frameSkip)
        {
            return;
        }

        // A clip cleared on completion further down is replaced only on the next Update that gets
        // this far.
        if (currentAnimationClip == null)
        {
            if (animationQueue.Count > 0)
            {
                currentAnimationClip = animationQueue.Dequeue();
            }
            if (currentAnimationClip != null)
            {
                startFrame = currentAnimationClip.animInfo.startFrame;
                // Example: startFrame 10 with frameCount 5 gives endFrame 14, the clip's last
                // frame.
                endFrame = startFrame + currentAnimationClip.animInfo.frameCount - 1;
                if (currentAnimationClip.clipType == LWFAnimationClipType.Loop || currentAnimationClip.clipType == LWFAnimationClipType.PlayOnce)
                {
                    // Jumps to the clip start and passes one tick to UpdateLWF so the first frame
                    // is applied at once.
                    lwf.rootMovie.GotoAndPlay(startFrame);
                    UpdateLWF(lwf.tick);
                }
                else if (currentAnimationClip.clipType == LWFAnimationClipType.Stop)
                {
                    // For a Stop clip, playValue is a 1-based frame within the clip, clamped to
                    // it: with frames 10 to 14, playValue 3 holds frame 12, 0 holds 10 and 9 holds
                    // 14.
                    int moveTo = startFrame + currentAnimationClip.playValue - 1;
                    if (moveTo < startFrame)
                    {
                        moveTo = startFrame;
                    }
                    if (moveTo > endFrame)
                    {
                        moveTo = endFrame;
                    }
                    lwf.rootMovie.GotoFrame(moveTo);
                    lwf.rootMovie.Stop();
                    // Events are dropped so none fire while the frame is held.
                    currentAnimationClip.eventQueue.Clear();
                }
                else if (currentAnimationClip.clipType == LWFAnimationClipType.DelayStart)
                {
                    // For DelayStart, playValue is the number of ticks to wait before the clip
                    // plays once.
                    delayStartTimer = 0f;
                }
                lastClip = currentAnimationClip.animInfo.animation;
                if (animationStartDelegate != null)
                {
                    animationStartDelegate(currentAnimationClip.animInfo.animation);
                }
            }
        }

        if (currentAnimationClip != null)
        {
            // Only the head is checked, so this fires every reached event in order only while the
            // queue is sorted by eventStart, as LoadAnimationInfo leaves eventList.
            while (currentAnimationClip.eventQueue.Count > 0 && currentAnimationClip.eventQueue.Peek().eventStart <= currentFrame)
            {
                LWFEventInfo eventInfo = currentAnimationClip.eventQueue.Dequeue();
                if (animationEventDelegate != null)
                {
                    animationEventDelegate(eventInfo.eventID);
                }
            }

            if (currentAnimationClip.clipType == LWFAnimationClipType.Loop)
            {
                // For Loop, playValue counts loops still to play. With 2, the first end lowers it
                // to 1 and restarts, and the second lowers it to 0, stops and reports completion;
                // 0 or less loops forever.
                if (currentFrame >= endFrame)
                {
                    if (currentAnimationClip.playValue > 0)
                    {
                        currentAnimationClip.playValue -= 1;
                        if (currentAnimationClip.playValue == 0)
                        {
                            lwf.rootMovie.Stop();
                            var completedAnim = currentAnimationClip;
                            // Cleared before the callback, because clearing after it would drop a
                            // clip the callback started through PlayClip.
                            currentAnimationClip = null;
                            if (animationCompleteDelegate != null)
                            {
                                animationCompleteDelegate(completedAnim.animInfo.animation);
                            }
                        }
                        else
                        {
                            lwf.rootMovie.GotoAndPlay(startFrame);
                            // Each pass rebuilds the event queue from eventList so the clip's
                            // events fire again.
                            currentAnimationClip.eventQueue = new Queue<LWFEventInfo>(currentAnimationClip.eventList);
                        }
                    }
                    else
                    {
                        lwf.rootMovie.GotoAndPlay(startFrame);
                        currentAnimationClip.eventQueue = new Queue<LWFEventInfo>(currentAnimationClip.eventList);
                    }
                }
            }
            else if (currentAnimationClip.clipType == LWFAnimationClipType.PlayOnce)
            {
                if (currentFrame >= endFrame)
                {
                    lwf.rootMovie.Stop();
                    var completedAnim = currentAnimationClip;
                    currentAnimationClip = null;
                    if (animationCompleteDelegate != null)
                    {
                        animationCompleteDelegate(completedAnim.animInfo.animation);
                    }
                }
            }
            else if (currentAnimationClip.clipType == LWFAnimationClipType.DelayStart)
            {
                // Once the wait runs out the clip becomes PlayOnce, so the PlayOnce end check
                // later completes it.
                if (currentAnimationClip.playValue <= 0)
                {
                    currentAnimationClip.clipType = LWFAnimationClipType.PlayOnce;
                    lwf.rootMovie.GotoAndPlay(startFrame);
                }
                else
                {
                    // Counts this call's Time.deltaTime, not accruedDelta. Example with a 1/30 s
                    // tick: 0.05 s makes 1 whole tick, playValue drops by 1 and about 0.0167 s
                    // carries over.
                    float delta = Time.deltaTime * playSpeed;
                    delayStartTimer += delta;
                    if (delayStartTimer >= lwf.tick)
                    {
                        int deltaFrame = Mathf.FloorToInt(delayStartTimer / lwf.tick);
                        currentAnimationClip.playValue -= deltaFrame;
                        delayStartTimer -= lwf.tick * deltaFrame;
                    }
                }
            }
        }

        // The advance is capped at the ticks left to endFrame so one large delta cannot carry the
        // movie past the clip end before the end checks see it: with tick 1/30, frame 12 of 14 and
        // 0.1 s accrued, about 0.0667 s is applied.
        if (isPlaying)
        {
            float deltaTime = accruedDelta * playSpeed;
            float maxNextDelta = (endFrame - currentFrame) * lwf.tick;
            if (deltaTime > maxNextDelta)
            {
                UpdateLWF(maxNextDelta);
            }
            else
            {
                UpdateLWF(deltaTime);
            }
        }

        accruedDelta = 0f;
    }

    #region Initialization
    /// <summary>
    /// LoadAnimationInfo runs before Load because a flags file can switch useAdditionalColor on,
    /// and Load takes that value.
    /// </summary>
    public virtual void Initialize()
    {
        LoadAnimationInfo();

        if (trackObject)
        {
            LoadTrackingInfo();
        }

        Load(animationBytesPath, animationTextureFolder, combinedMesh: true, useAdditionalColor: useAdditionalColor);
        lwf.FitForHeight(1);

        // With both flags off, Awake's Stop ran before any movie existed, so the freshly loaded
        // movie is stopped here.
        if (!loadOnStart && !playOnStart)
        {
            Stop();
        }
    }

    /// <summary>
    /// Each non-blank row is split by GHTool.ParseRow into a name, a start frame and a frame count.
    /// Columns 2 and 3 must parse as integers on every row, ADDITIONALCOLORS and EVENT rows
    /// included, or Convert.ToInt32 throws.
    /// </summary>
    public virtual void LoadAnimationInfo()
    {
        string filepath = animationFlagsPath;
        if (filepath.Length == 0)
        {
            return;
        }
        if (allLoadedFlags.Contains(filepath))
        {
            // The file is parsed once, but useAdditionalColor belongs to each sprite, so it is set
            // again from the remembered set.
            if (additionalColorFlags.Contains(filepath))
            {
                useAdditionalColor = true;
            }
            return;
        }

        TextAsset binary = (TextAsset)Resources.Load(filepath, typeof(TextAsset));
        if (binary == null)
        {
            Debug.LogError("Error: Failed to load <" + filepath + ">");
            return;
        }

        if (!allAnimations.ContainsKey(GetAnimationID()))
        {
            allAnimations[GetAnimationID()] = new Dictionary<string, LWFAnimationInfo>();
        }

        string textStr = binary.text;
        string[] rows = textStr.Split('\n');

        foreach (string row in rows)
        {
            if (row.Trim() == string.Empty)
            {
                continue;
            }
            string[] items = GHTool.ParseRow(row);
            string animation = items[0].Trim();
            int start = Convert.ToInt32(items[1]);
            int count = Convert.ToInt32(items[2]);
            LWFEventInfo eventInfo = null;
            if (animation == "ADDITIONALCOLORS")
            {
                useAdditionalColor = true;
                additionalColorFlags.Add(filepath);
            }
            else
            {
                char splitChar = '|';
                string eventDef = "EVENT";
                // An EVENT row carries "EVENT|animation|eventID" in its name column, and its start
                // column is the event frame; its count is ignored. Example: EVENT|Walk|Step with
                // start 12 adds event Step at frame 12 to Walk. It may precede the animation's own
                // row, which fills the frames in later.
                if (animation.StartsWith(eventDef))
                {
                    string[] args = animation.Split(splitChar);
                    animation = args[1];
                    eventInfo = new LWFEventInfo(args[2], start);
                }

                if (!allAnimations[GetAnimationID()].ContainsKey(animation))
                {
                    allAnimations[GetAnimationID()][animation] = new LWFAnimationInfo();
                }

                LWFAnimationInfo animInfo = allAnimations[GetAnimationID()][animation];
                if (eventInfo != null)
                {
                    animInfo.eventList.Add(eventInfo);
                }
                else
                {
                    // A repeated animation row overwrites the earlier start and count.
                    animInfo.startFrame = start;
                    animInfo.frameCount = count;
                    animInfo.animation = animation;
                }
            }
        }

        // Sorted by frame so Update can fire events by peeking at the head of the queue.
        foreach (string key in allAnimations[GetAnimationID()].Keys)
        {
            allAnimations[GetAnimationID()][key].eventList = allAnimations[GetAnimationID()][key].eventList.OrderBy(o=>o.eventStart).ToList();
        }

        allLoadedFlags.Add(filepath);
    }

    /// <summary>
    /// With no flags path the type name is the key, so all such sprites of that type share one
    /// table.
    /// </summary>
    protected virtual string GetAnimationID()
    {
        if (animationFlagsPath.Length > 0)
        {
            return animationFlagsPath;
        }
        else
        {
            return GetType().ToString();
        }
    }

    /// <summary>
    /// The lookup uses T's ToString(), which must match the flags file's name column exactly.
    /// </summary>
    public virtual LWFAnimationInfo GetLWFAnimationInfo(T anim)
    {
        return GetLWFAnimationInfo(anim.ToString());
    }

    /// <summary>
    /// Returns null with an error logged when the ID has no table or the name is absent; the play
    /// and queue methods then do nothing.
    /// </summary>
    public virtual LWFAnimationInfo GetLWFAnimationInfo(string anim)
    {
        LWFAnimationInfo result = null;
        if (allAnimations.ContainsKey(GetAnimationID()))
        {
            allAnimations[GetAnimationID()].TryGetValue(anim, out result);
        }

        if (result == null)
        {
            Debug.LogError("<" + anim + "> animation info does not exist");
        }
        return result;
    }

    /// <summary>
    /// Same lookup without the error log, for checking before playing.
    /// </summary>
    public bool AnimationInfoExists(T anim)
    {
        if (allAnimations.ContainsKey(GetAnimationID()) && allAnimations[GetAnimationID()].ContainsKey(anim.ToString()))
        {
            return true;
        }
        return false;
    }
    #endregion

    #region Play Clips
    public virtual void PlayAnimation(T anim, LWFAnimationClipType animType, int playValue = 0)
    {
        PlayAnimation(anim.ToString(), animType, playValue);
    }

    /// <summary>
    /// Replaces whatever is current or queued; QueueAnimation appends instead.
    /// </summary>
    public virtual void PlayAnimation(string anim, LWFAnimationClipType animType, int playValue = 0)
    {
        LWFAnimationInfo animInfo = GetLWFAnimationInfo(anim);
        if (animInfo != null)
        {
            frameSkip = halfFrameRate;
            // At half frame rate frameSkip is set, as in Awake, so Update's flip clears it and a
            // newly played clip starts on that Update.
            LWFAnimationClip clip = new LWFAnimationClip(animInfo, animType, playValue, animInfo.eventList);
            PlayClip(clip);
        }
    }

    public virtual void QueueAnimation(T anim, LWFAnimationClipType animType, int playValue = 0)
    {
        QueueAnimation(anim.ToString(), animType, playValue);
    }

    public virtual void QueueAnimation(string anim, LWFAnimationClipType animType, int playValue = 0)
    {
        LWFAnimationInfo animInfo = GetLWFAnimationInfo(anim);
        if (animInfo != null)
        {
            LWFAnimationClip clip = new LWFAnimationClip(animInfo, animType, playValue, animInfo.eventList);
            QueueClip(clip);
        }
    }

    /// <summary>
    /// Plays the whole movie, frame 1 through totalFrames.
    /// </summary>
    public virtual void PlayClipOnce()
    {
        if (lwf != null)
        {
            PlayClipOnce(1, lwf.rootMovie.totalFrames);
        }
    }

    public virtual void PlayClipOnce(int startFrame, int clipLength)
    {
        PlayClipOnce(new LWFAnimationInfo(startFrame, clipLength));
    }

    public virtual void PlayClipOnce(LWFAnimationInfo animInfo)
    {
        LWFAnimationClip clip = new LWFAnimationClip(animInfo, LWFAnimationClipType.PlayOnce);
        PlayClip(clip);
    }

    public virtual void PlayLoopedClip()
    {
        if (lwf != null)
        {
            PlayLoopedClip(1, lwf.rootMovie.totalFrames, 0);
        }
    }

    /// <summary>
    /// numOfLoops 0 loops forever; n plays the range n times and then completes.
    /// </summary>
    public virtual void PlayLoopedClip(int startFrame, int clipLength, int numOfLoops = 0)
    {
        PlayLoopedClip(new LWFAnimationInfo(startFrame, clipLength), numOfLoops);
    }

    public virtual void PlayLoopedClip(LWFAnimationInfo animInfo, int numOfLoops = 0)
    {
        LWFAnimationClip clip = new LWFAnimationClip(animInfo, LWFAnimationClipType.Loop, numOfLoops);
        PlayClip(clip);
    }

    /// <summary>
    /// Clears the queue and current clip, then calls Update at once so the clip starts now rather
    /// than next frame. The replaced clip gets no completion callback.
    /// </summary>
    public virtual void PlayClip(LWFAnimationClip animClip)
    {
        ClearQueue();
        animationQueue.Enqueue(animClip);
        currentAnimationClip = null;
        Update();
    }

    public virtual void PlayClips(params LWFAnimationClip[] animations)
    {
        ClearQueue();
        QueueClips(animations);
        currentAnimationClip = null;
        Update();
    }

    public virtual void QueueClip(LWFAnimationClip animClip)
    {
        animationQueue.Enqueue(animClip);
    }

    public virtual void QueueClips(params LWFAnimationClip[] animations)
    {
        for (int i = 0; i < animations.Length; i++)
        {
            QueueClip(animations[i]);
        }
    }

    public virtual void SetAnimationSpeed(float speed = 1f)
    {
        playSpeed = speed;
    }

    /// <summary>
    /// Keeps the current clip, so its end and event checks continue from the new frame; only queued
    /// clips are dropped.
    /// </summary>
    public virtual void SetAnimationFrame(int frame)
    {
        if (lwf != null)
        {
            lwf.rootMovie.GotoFrame(frame);
        }
        ClearQueue();
    }
    #endregion

    #region Control
    /// <summary>
    /// A held Stop clip becomes PlayOnce so it completes at endFrame; a waiting DelayStart clip
    /// skips the rest of its delay and restarts from startFrame.
    /// </summary>
    public virtual void Play()
    {
        if (currentAnimationClip != null)
        {
            if (currentAnimationClip.clipType == LWFAnimationClipType.Stop)
            {
                currentAnimationClip.clipType = LWFAnimationClipType.PlayOnce;
            }
            else if (currentAnimationClip.clipType == LWFAnimationClipType.DelayStart)
            {
                currentAnimationClip.clipType = LWFAnimationClipType.PlayOnce;
                lwf.rootMovie.GotoFrame(startFrame);
            }
        }
        if (lwf != null)
        {
            lwf.rootMovie.Play();
        }
    }

    /// <summary>
    /// Drops the current and queued clips without completion callbacks and makes currentAnimation
    /// report "None".
    /// </summary>
    public virtual void Stop()
    {
        if (lwf != null)
        {
            lwf.rootMovie.Stop();
        }
        ClearQueue();
        currentAnimationClip = null;
        lastClip = "None";
    }

    public virtual void ClearQueue()
    {
        animationQueue.Clear();
    }

    public virtual void SetDefaultAnimation(T anim)
    {
        SetDefaultAnimation(anim.ToString());
    }

    public virtual void SetDefaultAnimation(string anim)
    {
        defaultAnimation = anim;
    }
    #endregion

    #region Resource Management
    /// <summary>
    /// Builds the same ResourceCache key as ReloadTexture from the data name, texture prefix and
    /// textures[0] filename; only the first texture is handled, and a missing key does nothing.
    /// </summary>
    public virtual void UnloadTexture()
    {
        string key = lwf.data.name + "/" + combinedMeshRendererfactory.texturePrefix + lwf.data.textures[0].filename;
        LWF.UnityRenderer.ResourceCache cache = LWF.UnityRenderer.ResourceCache.SharedInstance();
        if (cache.textureCache.ContainsKey(key))
        {
            Resources.UnloadAsset(cache.textureCache[key].Entity().material.mainTexture);
        }
    }

    /// <summary>
    /// Loads the prefixed texture name from Resources again and puts it back on the cached
    /// material, undoing UnloadTexture.
    /// </summary>
    public virtual void ReloadTexture()
    {
        string texturename = combinedMeshRendererfactory.texturePrefix + lwf.data.textures[0].filename;
        string key = lwf.data.name + "/" + texturename;
        LWF.UnityRenderer.ResourceCache cache = LWF.UnityRenderer.ResourceCache.SharedInstance();
        if (cache.textureCache.ContainsKey(key))
        {
            cache.textureCache[key].Entity().material.mainTexture = Resources.Load(texturename) as Texture2D;
        }
    }
    #endregion

    #region Tracking
    /// <summary>
    /// Both dictionaries are created before the load check, so a missing file leaves them empty
    /// rather than null. Each row gives frame, x, y and a Z rotation in radians turned into
    /// degrees; a repeated frame overwrites the earlier one.
    /// </summary>
    public void LoadTrackingInfo()
    {
        string filePath = animationTextureFolder + "TrackFlags";
        TextAsset binary = (TextAsset)Resources.Load(filePath, typeof(TextAsset));
        trackedItemPositions = new Dictionary<int, Vector3>();
        trackedItemRotations = new Dictionary<int, Vector3>();
        if (binary == null)
        {
            Debug.LogError("Can't load LWF track flags");
            return;
        }

        string textStr = binary.text;
        string[] rows = textStr.Split('\n');
        for (int i = 0; i < rows.Length; i++)
        {
            if (rows[i].Trim() == string.Empty)
            {
                continue;
            }
            string[] items = GHTool.ParseRow(rows[i]);
            int frame = Convert.ToInt32(items[0]);
            float xPos = (float)Convert.ToDouble(items[1]);
            float yPos = (float)Convert.ToDouble(items[2]);
            float zRot = (float)Convert.ToDouble(items[3]);

            trackedItemPositions[frame] = new Vector3(xPos, yPos, 0f);
            trackedItemRotations[frame] = Vector3.forward * zRot * Mathf.Rad2Deg;
        }
    }

    /// <summary>
    /// Needs LoadTrackingInfo to have run, as Initialize does when trackObject is set; a frame with
    /// no row yields Vector3.zero.
    /// </summary>
    public Vector3 GetTrackedItemPosition()
    {
        if (trackObject)
        {
            Vector3 trackedPos;
            trackedItemPositions.TryGetValue(currentFrame, out trackedPos);
            return trackedPos;
        }
        return Vector3.zero;
    }

    public Vector3 GetTrackeItemRotation()
    {
        if (trackObject)
        {
            Vector3 trackedRot;
            trackedItemRotations.TryGetValue(currentFrame, out trackedRot);
            return trackedRot;
        }
        return Vector3.zero;
    }
    #endregion
}
