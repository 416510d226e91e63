// Stand-in for the LWF runtime (namespace LWF: LWF, Movie, ColorTransform, Data), the player of
// Flash-made animations. The renderer is not rebuilt: there is no .lwf data here, so every loaded
// movie is a blank one of BLANK_TOTAL_FRAMES frames that keeps its frame counter. While playing it
// advances one frame per `tick` of time given to it; a goto shows its frame on the next update
// without advancing, and GotoFrame holds the frame (the movie stops there).
using System;

namespace LWF
{
	public class LWF
	{
		public const int BLANK_TOTAL_FRAMES = 100000;
		public const float BLANK_FRAME_RATE = 30f;

		public Data data { get; private set; }
		public Movie rootMovie { get; private set; }
		/// <summary>Seconds per frame.</summary>
		public float tick { get; private set; }

		internal LWF(Data data, float frameRate, int totalFrames)
		{
			this.data = data;
			tick = 1f / frameRate;
			rootMovie = new Movie(totalFrames);
		}

		/// <summary>Scales the movie to a height; nothing is drawn here.</summary>
		public void FitForHeight(float height)
		{
		}

		internal void Exec(float deltaTime)
		{
			rootMovie.Advance(deltaTime, tick);
		}
	}

	public class Movie
	{
		int frame = 1;
		bool isPlaying = true;
		bool showJumpedFrame;
		float pendingTime;

		internal Movie(int totalFrames)
		{
			this.totalFrames = totalFrames;
		}

		/// <summary>1-based.</summary>
		public int currentFrame { get { return frame; } }
		public bool playing { get { return isPlaying; } }
		public int totalFrames { get; private set; }

		public void GotoAndPlay(int frameNo)
		{
			Jump(frameNo);
			isPlaying = true;
		}

		/// <summary>Goes to the frame and holds it.</summary>
		public void GotoFrame(int frameNo)
		{
			Jump(frameNo);
			isPlaying = false;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void Play()
		{
			isPlaying = true;
		}

		/// <summary>Nothing is drawn, so the colour is not kept.</summary>
		public void SetColorTransform(ColorTransform colorTransform)
		{
		}

		void Jump(int frameNo)
		{
			frame = Math.Max(1, Math.Min(totalFrames, frameNo));
			pendingTime = 0f;
			showJumpedFrame = true;
		}

		internal void Advance(float deltaTime, float tick)
		{
			if (!isPlaying || deltaTime <= 0f)
			{
				return;
			}
			if (showJumpedFrame)
			{
				// The update after a goto shows the frame gone to.
				showJumpedFrame = false;
				return;
			}
			pendingTime += deltaTime;
			// The small allowance keeps float sums of whole ticks from losing a frame.
			int frames = (int)Math.Floor(pendingTime / tick + 1e-3);
			if (frames <= 0)
			{
				return;
			}
			pendingTime = Math.Max(0f, pendingTime - frames * tick);
			// Past the last frame a movie starts again from the first.
			frame = (int)((frame - 1 + (long)frames) % totalFrames) + 1;
		}
	}

	public class ColorTransform
	{
		public ColorTransform(float multiRed, float multiGreen, float multiBlue, float multiAlpha,
			float addRed, float addGreen, float addBlue, float addAlpha)
		{
		}
	}

	/// <summary>What a loaded movie knows of its file: its name and the texture files it uses.</summary>
	public class Data
	{
		public string name;
		public Format.Texture[] textures;
	}

	namespace Format
	{
		public class Texture
		{
			public string filename;
		}
	}
}
