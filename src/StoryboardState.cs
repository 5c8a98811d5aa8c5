using System.Windows.Media.Animation;

namespace ZenmeTec
{
	/// <summary>
	/// Holds one animation while it runs: its type, the storyboard, the current frame and its full
	/// length in frames, and how it hands off to an animation already playing.
	/// </summary>
	public class StoryboardState
	{
		ALTAVELTimeWindow.TitleWindowStoryboardTypes _sbType;
		/// <summary>
		/// Тип анимации
		/// </summary>
		public ALTAVELTimeWindow.TitleWindowStoryboardTypes SbType 
		{
			get { return _sbType; }
			set { _sbType = value; }
		}

		Storyboard _sb;
		/// <summary>
		/// Сами данные по анимации
		/// </summary>
		public Storyboard Sb 
		{
			get { return _sb; }
			set { _sb = value; }
		}

		int _currFrame;
		/// <summary>
		/// Текущий стоп-кадр анимации
		/// </summary>
		public int CurrFrame 
		{
			// Together with DurationInFrames this gives the progress; a frame at or past the
			// duration means the end of the animation.
			get { return _currFrame; }
			set { _currFrame = value; }
		}

		int _durationInFrames;
		/// <summary>
		/// Полная длина анимации в кол-ве кадров
		/// </summary>
		public int DurationInFrames 
		{
			get { return _durationInFrames; }
			set { _durationInFrames = value; }
		}

		HandoffBehavior _behavior;
		/// <summary>
		/// Поведение анимации
		/// </summary>
		public HandoffBehavior Behavior 
		{
			get { return _behavior; }
			set { _behavior = value; }
		}

		object _tag;
		/// <summary>
		/// Для хранения ассоциированной с анимацией информации
		/// </summary>
		public object Tag 
		{
			// Carries any caller data for the animation; nothing in this class reads it.
			get { return _tag; }
			set { _tag = value; }
		}
	}
}
