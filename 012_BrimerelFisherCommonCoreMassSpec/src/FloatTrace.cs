using System;
using System.Drawing;
using System.Text;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
	/// FloatTrace
	///
	/// This is a text graph trace that holds float type data.
	///
	///
	internal abstract class FloatTrace : TraceBase
	{
        double _startRange;
		double _endRange;
        int _startIndex;
        int _endIndex;
		int _points;
		float[] _data;
		int _dataLength;
        IndexToData _indexToData;

		int[] _scaledX;
		int[] _scaledY;
		float[] _amplified;
		Point[] _pointsArray;

		public void GetData(out float[] data, out int length)
		{
			data = _data;
			length = _dataLength;
		}

        public void GetIndex(out int start, out int end)
        {
            start = _startIndex;
            end = _endIndex;
        }

        public void SetIndexToData(IndexToData indexToData)
        {
            _indexToData = indexToData;
        }

        /// <inheritdoc />
        public override double TraceMinimumXdata()
        {
            if (_data == null || _dataLength <= 0 || _indexToData == null) return 0;
            return _indexToData.Convert(0);
        }

        /// <inheritdoc />
        public override double TraceMaximumXdata()
        {
            if (_data == null || _dataLength <= 0 || _indexToData == null) return 0;
            return _indexToData.Convert(_dataLength - 1);
        }

        public FloatTrace()
        {
            _endIndex = -1;
        }

        /// SetData
        ///
		/// Sets the points for this trace, not as a copy.
		///
        public void SetData(float[] data, int dataLength)
        {
            _data = data;
            _dataLength = dataLength;
            this.InvalidateNormalization();

        }

		public override void SetRange(double start, double end, double timeStart, double timeEnd)
		{
            //
            // Hold the actual XRange as well as converted to indexes
            //
            _startRange = start;
            // A reversed range collapses to zero width; ScaleXOffsets then puts every point at the
            // left edge.
            _endRange = Math.Max(end, start);
		}

        public override void SetIndexRange (int start, int end)
        {
            _startIndex = start;
            _endIndex = end;
            // Both ends are inclusive. The default end of -1 with start 0 gives zero points, so
            // nothing is drawn.
            _points = _endIndex - _startIndex + 1;
            this.NormalizeToDisplayRangeValid = false;
        }


        private double GetMax(int start, int end)
        {
            double spectrumMaxYValue = 0;

            if (_data != null)
            {
                for (int index = start; index <= end; index++)
                {
                    if (_data[index] > spectrumMaxYValue)
                    {
                        spectrumMaxYValue = _data[index];
                    }
                }
            }
            return spectrumMaxYValue;
        }

        /// IntensityMax
        ///
		/// Returns the maximum value of intensity (i.e. spectrumMaxYValue)
        /// depending on the setting.
		///
		internal override double MaximumYdataValue ()
		{
            if (BaseModeForTrace == BaseMode.LargestData)
            {
                if (!NormalizeFullValid)
                {
                    // The cached full-data maximum lasts until SetData invalidates it. The display
                    // range maximum is cached separately and cleared by SetIndexRange.
                    NormalizeFullDataValue = GetMax(0, _dataLength - 1);
                    NormalizeFullValid = true;
                }
                return NormalizeFullDataValue;
            }

            if (!NormalizeToDisplayRangeValid)
            {
                // Maxima start at 0, so data that is all negative reports 0.
                NormalizeToDisplayRangeDataValue = GetMax(_startIndex, _endIndex);
                NormalizeToDisplayRangeValid = true;
            }
            return NormalizeToDisplayRangeDataValue;
		}

        /// MinimumYdataValue()
        ///
		/// Returns the minimum value of intensity depending on the setting
        /// as per MaximumYdataValue.
		///
		protected override double MinimumYdataValue ()
		{
			// Null data returns this sentinel unchanged.
			double spectrumMinYValue = 1e30;   // Big Number, larger than any possible start value

            if (_data != null)
            {
                int index;
                int startIndex;
                int endIndex;

                if (BaseModeForTrace == BaseMode.LargestData)
                {
                    startIndex = 0;
                    endIndex = _dataLength - 1;
                }
                else
                {
                    startIndex = _startIndex;
                    endIndex = _endIndex;
                }
                for (index = startIndex; index <= endIndex; index++)
				{
					if (_data [index] < spectrumMinYValue)
						spectrumMinYValue = _data [index];
				}
			}
			return spectrumMinYValue;
		}

  
		private void CreateTables()
		{
			DeleteTables();
            _scaledX = new int[_points];
			_scaledY = new int[_points];
			_amplified = new float[_points];
			_pointsArray = new Point[_points];
		}

		private void DeleteTables()
		{
			_scaledX = null;
			_scaledY = null;
			_amplified = null;
			_pointsArray = null;
		}

		/// Draw a trace to the given graphics handle.
        ///
        /// <param name="graphics"></param>
		///
		public override void Draw(System.Drawing.Graphics graphics)
		{
            if (_points > 0)
			{
				// Tables are sized to _points and rebuilt on each draw, then released afterwards.
				CreateTables();
				if ( (_scaledX != null) && (_amplified != null) && (_scaledY != null) && (_pointsArray != null) )
				{
					//
					// Build a segment of small lines.  This is fast and the line
					// segments are so small that they look like a single curve.
					//

					//
					// Scale X co-ordinate now for an effective x move
					//
					ScaleXOffsets(_scaledX);

					//
					// Make the table of amplified Intensity values
					// This is fairly fast compared to scaling
					//
					AmplifyIntensity(_amplified);

					//
					// Scale Y in pixels to graph position
					//
					ScaleY(_amplified, _scaledY);

					//
					// Compress into the point array structure needed for
					// line drawing.
					//
					MakePoints(_scaledX, _scaledY, _pointsArray);

					//
					// Draw the points array
					//
					DrawPoints(graphics);
				}
				DeleteTables();
			}
		}

		/// This combines the x and y scaled data into the form needed for drawing
		///
		public void MakePoints(int[] scaledXOffsets, int[] scaledY, Point[] points)
		{
			int left = this.RectangleRegion.Left;
			int count;
			// Loop length follows the X table, which must be no longer than points.
			int total = scaledXOffsets.Length;
			for (count = 0; count < total; count++)
			{
				points[count].X = scaledXOffsets[count] + left;
				points[count].Y = scaledY[count];
			}
		}

		private void DrawPoints(System.Drawing.Graphics graphics)
		{
			if ( (_pointsArray != null) && (_pointsArray.Length > 1) )
			{
				graphics.DrawLines(System.Drawing.Pens.Black, _pointsArray);
			}

			//
			// Now deal with annotation
			//
			foreach (TextLabel label in AnnotationList)
			{
				//
                // Annotation uses Y pixel collision detection, so calculate current
                // occlusion table.
                // Set all heights to maximum, so anything on a trace bigger than this
                // will always just fit on the screen.
                //
				Collision collisionTable = new Collision(this.RectangleRegion.Left, this.RectangleRegion.Right, this.RectangleRegion.Bottom);
				int xPixels = this.RectangleRegion.Right - this.RectangleRegion.Left;
				double xRange = _endRange - _startRange;
				// Pixels per X unit for annotation placement. A zero-width range divides by zero
				// and gives infinity.
				double oneXPixel = xPixels / xRange;
				if (_pointsArray != null)
				{
					for (int index = 1; index < _points; index++)
					{
						// Each segment marks the highest pixel it reaches (smallest Y), so labels
						// avoid overlapping the line.
						collisionTable.TraceHeight(_pointsArray[index - 1].X, _pointsArray[index].X,
												Math.Min(_pointsArray[index - 1].Y, _pointsArray[index].Y));
					}
				}
				label.Convert(this.GetYScaleFactor(), 0, RectangleRegion.Bottom, oneXPixel, _startRange, RectangleRegion.Left,
							this.Amplifier);
				label.RectangleRegion = this.LabelRectangleRegion;
				label.Collision = collisionTable;
				label.Rotate = false;
				label.Draw(graphics);
			}
		}

        /// ScaleXOffsets
        /// Converts each index in the display range to a pixel offset from the left edge.
        ///
		public void ScaleXOffsets(int[] xScaled)
		{
			int count;

			int graphicsPixels = this.RectangleRegion.Right - this.RectangleRegion.Left;
			double xRange = _endRange - _startRange;
            if (xRange > 0)
            {
                double pixelsPerUnit = graphicsPixels / xRange;

                //
                // Create table
                //
                if (_indexToData != null)
                {
                    // Without an index-to-data converter the offsets keep their array defaults of
                    // zero.
                    for (count = _startIndex; count <= _endIndex; count++)
                    {
                        xScaled[count - _startIndex] = (int)((_indexToData.Convert(count) - _startRange) * pixelsPerUnit);
                    }
                }
            }
            else
            {
                for (count = _startIndex; count <= _endIndex; count++)
                {
                    xScaled[count - _startIndex] = 0;
                }
            }
		}

		/// AmplifyIntensity
		/// Present the intensity data after application of an amplifier
		/// Note that the Amplifier is allowed to be null...
		/// Can only amplify in intensity mode, no conversion mode here
		///
		public void AmplifyIntensity(float[] results)
		{
            if ((_data != null) && (_indexToData != null))
			{
				int count;
				if ( (Amplifier != null) && (Amplifier.Filled()) )
				{
					Amplifier.BeginPlot();
					for (count = _startIndex; count <= _endIndex; count++)
					{
						// BeginPlot must run before the first Factor call in each pass.
						results[count - _startIndex] = (float)(_data[count] *
                            Amplifier.Factor(_indexToData.Convert(count)));
					}
				}
				else
				{
					for (count = _startIndex; count <= _endIndex; count++)
					{
						results[count - _startIndex] = _data[count];
					}
				}
			}
		}

        /// AmplifyIntensity
        /// Present the intensity data after application of an amplifier
        /// compressed to the size of the array.  Compression only takes place
        /// in standard mode.  No point to compress in conversion mode as it
        /// just hides the real scan data.
        ///
        public void AmplifyIntensity(float[] results, int[] compress)
        {
            if ((this._data != null) && (this._indexToData != null))
            {
                int index = _startIndex;
                if ((this.Amplifier != null) && (this.Amplifier.Filled()))
                {
                    Amplifier.BeginPlot();
                    for (int rowIndex = 0; rowIndex < compress.Length; rowIndex++)
                    {
                        // Each compress entry is a count of consecutive points folded into one row
                        // by taking the maximum. Counts must sum to at most the display range, and
                        // a count of 0 still uses one point.
                        float max = (float)(_data[index] * Amplifier.Factor(_indexToData.Convert(index)));
                        index++;
                        for (int loop = 1; loop < compress[rowIndex]; loop++)
                        {
                            float current = (float)(_data[index] * Amplifier.Factor(_indexToData.Convert(index)));
                            index++;
                            if (current > max)
                            {
                                max = current;
                            }
                        }
                        results[rowIndex] = max;
                    }
                }
                else
                {
                    for (int rowIndex = 0; rowIndex < compress.Length; rowIndex++)
                    {
                        float max = _data[index++];
                        for (int loop = 1; loop < compress[rowIndex]; loop++)
                        {
                            float current = _data[index++];
                            if (current > max)
                            {
                                max = current;
                            }
                        }
                        results[rowIndex] = max;
                    }
                }
            }
        }

        /// GetYScaleFactor
		///
		/// return the current scale factor for intensity
		///
		private double GetYScaleFactor()
		{
			// Top minus bottom is negative, so higher intensity moves up the screen.
			int windowsPixels = this.RectangleRegion.Top - RectangleRegion.Bottom;
			double intensityRange = this.GetScalingMode().IntensityRange;
			// A zero or negative intensity range is treated as 1, which avoids a divide by zero.
			if(intensityRange <= 0)
				intensityRange =1;
			return windowsPixels / intensityRange;
		}

		/// ScaleY
		/// Scales the intensity values to the window pixels, applies any amplification factors
		/// using the factor mechanism.
		public void ScaleY(float[] intensites, int[] yPixel)
		{
			int count;
			double yScaleFactor = GetYScaleFactor();

			int baseline = RectangleRegion.Bottom;
			int top = RectangleRegion.Top;
			for(count= 0; count<intensites.Length; count++)
			{
				int current =  (int) ((intensites[count]) * yScaleFactor) + baseline;
				// Values are clamped to the top edge so the trace is not drawn above the region.
				// There is no clamp at the bottom.
				yPixel[count] = Math.Max(current, top);
			}
		}

    }
}
