/*
 * Wraps a compiled pixel shader, loaded from this assembly's resources, as a WPF effect. The Input
 * brush is bound to sampler register s0, and eight double dependency properties are each bound to
 * one shader constant register, c0 through c7; changing any of them copies the new value to the
 * shader through its callback. The constructor loads the shader through a pack URI built by
 * MakePackUri and then pushes the current value of Input and of each of the eight properties once.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Common.ProjectPlayer.PixelTwister
{
    /// <summary>
    /// Применяет эффекты искажения по полярным координатам к переданной фигуре
    /// </summary>
	public class PolarShaderEffect : ShaderEffect
	{
	
        /// <summary>
        /// Объявляем статические переменные у класса-наследника
        /// </summary>
		private static PixelShader _pixelShader;

        /// <summary>
        /// Конструктор класса
        /// </summary>
		public PolarShaderEffect()
		{
			// Any exception from building or assigning the PixelShader is caught and dropped, so
			// construction goes on and the register updates below still run even when loading
			// fails.
			try
			{
				// Each new instance builds its own PixelShader and stores it in the shared static
				// field, so that field ends up holding the shader of the latest instance whose
				// load did not throw.
				_pixelShader = new PixelShader()
				{
					//Загружаем скомпилированный шейдер из ресурсов сборки
					UriSource = MakePackUri("ProjectPlayer/PixelTwister/Round.fxo")
				};

				//присваиваем PixelShader то, что сейчас у нас в статической переменной
				PixelShader = _pixelShader;

			}
			catch (Exception)
			{
			}

			//Присваевыем регистру С0 значение свойства InputProperty
			UpdateShaderValue(InputProperty);

			// Property callbacks fire only when a value changes, so these calls push the current
			// defaults into registers c0 to c7 once.
			UpdateShaderValue(TilingXProperty);
			UpdateShaderValue(DotProperty);
			UpdateShaderValue(DashProperty);
			UpdateShaderValue(ArcPositionProperty);
			UpdateShaderValue(ArcLengthProperty);
			UpdateShaderValue(MinimalIntensityProperty);
			UpdateShaderValue(PoiWidthProperty);
			UpdateShaderValue(ClampValueProperty);
		}

        #region "Зависимости компонентов"
		#region Зависимость "Регистра S0 текстуры"

		/// <summary>
		/// Binds the Input brush to sampler register s0, which the shader samples as the image to
		/// transform.
		/// </summary>
		public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty(
			"Input",
			typeof(PolarShaderEffect),
			0);
		public Brush Input
		{
			get { return (Brush)GetValue(InputProperty); }
			set { SetValue(InputProperty, value); }
		}
		#endregion
		#region Зависимость ArcPosition
		/// <summary>
		/// Default 0.4; PixelShaderConstantCallback(3) copies each new value into float register
		/// c3, so the index must match the register the shader reads.
		/// </summary>
		public static readonly DependencyProperty ArcPositionProperty = DependencyProperty.Register("ArcPosition",
				typeof(double),
				typeof(PolarShaderEffect),
				new UIPropertyMetadata(0.4, PixelShaderConstantCallback(3)));
		public double ArcPosition
		{
			get { return (double)GetValue(ArcPositionProperty); }
			set { SetValue(ArcPositionProperty, value); }
		}
		#endregion
		#region Зависимость ArcLength
		public static readonly DependencyProperty ArcLengthProperty = DependencyProperty.Register("ArcLength",
				typeof(double),
				typeof(PolarShaderEffect),
				new UIPropertyMetadata(0.3, PixelShaderConstantCallback(4)));
		public double ArcLength
		{
			get { return (double)GetValue(ArcLengthProperty); }
			set { SetValue(ArcLengthProperty, value); }
		}
		#endregion
		#region Зависимость MinimalIntensity
		public static readonly DependencyProperty MinimalIntensityProperty = DependencyProperty.Register("MinimalIntensity",
				typeof(double),
				typeof(PolarShaderEffect),
				new UIPropertyMetadata(0.0, PixelShaderConstantCallback(5)));
		public double MinimalIntensity
		{
			get { return (double)GetValue(MinimalIntensityProperty); }
			set { SetValue(MinimalIntensityProperty, value); }
		}
		#endregion
		#region Зависимость PoiWidth
		public static readonly DependencyProperty PoiWidthProperty = DependencyProperty.Register("PoiWidth",
				typeof(double),
				typeof(PolarShaderEffect),
				new UIPropertyMetadata(0.05, PixelShaderConstantCallback(6)));
		public double PoiWidth
		{
			get { return (double)GetValue(PoiWidthProperty); }
			set { SetValue(PoiWidthProperty, value); }
		}
		#endregion
		#region Зависимость ClampValue
		public static readonly DependencyProperty ClampValueProperty = DependencyProperty.Register("ClampValue",
				typeof(double),
				typeof(PolarShaderEffect),
				new UIPropertyMetadata(1.0, PixelShaderConstantCallback(7)));
		public double ClampValue
		{
			get { return (double)GetValue(ClampValueProperty); }
			set { SetValue(ClampValueProperty, value); }
		}
		#endregion
		#region Зависимость TilingX
		/// <summary>
		/// Register indices follow shader order, not declaration order: TilingX c0, Dot c1, Dash
		/// c2, then ArcPosition through ClampValue in c3 to c7.
		/// </summary>
		public static readonly DependencyProperty TilingXProperty = DependencyProperty.Register("TilingX",
				typeof(double),
				typeof(PolarShaderEffect),
				new UIPropertyMetadata(1.0, PixelShaderConstantCallback(0)));
		public double TilingX
		{
			get { return (double)GetValue(TilingXProperty); }
			set { SetValue(TilingXProperty, value); }
		}
		#endregion
		#region Зависимость Dot
		public static readonly DependencyProperty DotProperty = DependencyProperty.Register("Dot",
				typeof(double),
				typeof(PolarShaderEffect),
				new UIPropertyMetadata(0.012, PixelShaderConstantCallback(1)));
		public double Dot
		{
			get { return (double)GetValue(DotProperty); }
			set { SetValue(DotProperty, value); }
		}
		#endregion
		#region Зависимость Dash
		public static readonly DependencyProperty DashProperty = DependencyProperty.Register("Dash",
				typeof(double),
				typeof(PolarShaderEffect),
				new UIPropertyMetadata(0.005, PixelShaderConstantCallback(2)));
		public double Dash
		{
			get { return (double)GetValue(DashProperty); }
			set { SetValue(DashProperty, value); }
		}
		#endregion

        #endregion

        /// <summary>
        /// Метод MakePackUri 
        /// </summary>
        /// <param name="relativeFile">Параметр, принимающий путь к скомпилированному шейдеру.</param>
        /// <returns>Переменная с абсолютным путем к шейдеру.</returns>
		public static Uri MakePackUri(string relativeFile)
		{
			var assy = typeof(PolarShaderEffect).Assembly;
			// получаем строку с названием сборки.
			var shortName = assy.ToString().Split(',')[0];
			// Создаем Uri строку с абсолютным путем к файлу.
			string uriString = "pack://application:,,,/" + shortName + ";component/" + relativeFile;
			// Возврат абсолютного пути
			return new Uri(uriString);
		}
	}
}
