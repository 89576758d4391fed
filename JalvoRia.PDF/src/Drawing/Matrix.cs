using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Drawing2D = System.Drawing.Drawing2D;


namespace JalvoRia.PDF.Drawing {
	/// <summary>
	/// Matrix clone
	/// </summary>
	public class Matrix : ICloneable, IDisposable {
		public delegate void TransformEventHandler(object sender, TranformedEventArgs e);

		public class TranformedEventArgs : EventArgs
		{
			private string _transType;
			private object[] _parameters;
			private MatrixOrder _order;

			public TranformedEventArgs(string tranform, object[] parameters, MatrixOrder order) {
				_transType = tranform;
				_parameters = parameters;
				_order = order;
			}

			public string TransformType{
				get { return _transType; }

			}

			public object[] Parameters{
				get { return _parameters; }

			}

			public System.Drawing.Drawing2D.MatrixOrder Order{
				get { return _order; }

			}


		}

		public event TransformEventHandler Transformed;

		private Drawing2D.Matrix _innerMatrix;

		private Drawing2D.Matrix _transformMatrix;

		private bool disposed;

		public Matrix(){
			_transformMatrix = new Drawing2D.Matrix();
			_innerMatrix = new Drawing2D.Matrix();
		}

		public Matrix(float m11, float m12, float m21, float m22, float dx, float dy)
			: this() {
			Drawing2D.Matrix tmpMarix = new Drawing2D.Matrix(m11, m12, m21, m22, dx, dy);
			this.Multiply(tmpMarix, MatrixOrder.Prepend);
			tmpMarix.Dispose();
		}

		public Matrix(Drawing2D.Matrix matrix) : this() {
			this.Multiply(matrix, MatrixOrder.Prepend);
		}

		public float[] Elements{
			get { return  (float[])_transformMatrix.Elements.Clone(); }
		}

		public bool IsIdentity{
			get { return _transformMatrix.IsIdentity; }
		}

		public bool IsInvertible{
			get { return _transformMatrix.IsInvertible; }
		}

		public float OffsetX{
			get { return _transformMatrix.OffsetX; }
		}

		public float OffsetY{
			get { return _transformMatrix.OffsetY; }
		}

		public System.Drawing.Drawing2D.Matrix TransformMatrix
		{
			get { return _transformMatrix.Clone(); }
		}

		/// <summary>
		/// 同じ変換を持つ新しい Matrix を返す。内部の行列は複製し、元の Matrix と共有しない。
		/// </summary>
		/// <returns>ƒIƒuƒWƒFƒNƒg‚Ì V‚µ‚¢İâ°ÄBÌ§°Ìß¸Ò²İ</returns>
		public object Clone() {
			Matrix matrix = (Matrix)this.MemberwiseClone();
			matrix._innerMatrix = _innerMatrix.Clone();
			matrix._transformMatrix = _transformMatrix.Clone();
			return matrix;
		}


		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼®°‚É w’蔂ÝÂœÌ«¯¸¼Ê²İÝÙ‚ð‘‚·B
		/// </summary>
		/// <param name="matrix">w’蔂Ì«¯¸¼ÊÙ</param>
		public void Multiply(Matrix matrix) {
			Multiply(matrix, MatrixOrder.Prepend);
		}

		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼®°‚É w’蔂ÝÂœÌ«¯¸¼Ê²İÝÙ‚ð‘‚·B
		/// </summary>
		/// <param name="matrix">w’蔂Ì«¯¸¼ÊÙ</param>
		public void Multiply(Drawing2D.Matrix matrix) {
			Multiply(matrix, MatrixOrder.Prepend);
		}

		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼®°‚É w’蔂ÝÂœÌ«¯¸¼Ê²İÝÙ‚ð‘‚·B
		/// </summary>
		/// <param name="matrix">w’蔂Ì«¯¸¼ÊÙ</param>
		/// <param name="order">ew’è‚·‚é’l</param>
		public void Multiply(Matrix matrix, MatrixOrder order) {
			Multiply(matrix._innerMatrix.Clone(), order);
		}

		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼®°‚É w’蔂݃CÝÙ‚ð‚©‚¯‡‚í‚¹‚éB
		/// </summary>
		/// <param name="matrix">w’蔂Ì«¯¸¼ÊÙ</param>
		/// <param name="order">ew’è‚·‚é’l</param>
		public void Multiply(Drawing2D.Matrix matrix, MatrixOrder order) {
			_innerMatrix.Multiply(matrix, order);
			_transformMatrix.Multiply(matrix, order);

			if(Transformed == null){
				return;
			}

			TranformedEventArgs e = new TranformedEventArgs("MultiplyTransform", new object[]{matrix}, order);
			Transformed(this, e);
		}

		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼®°‚ÌÏÂ°Ù‚ðİÝÃÌߌ³‚½‚Ì“à—e‚Ìİÿ¸Ä¯¸Ä‚É—ê‚·B
		/// </summary>
		public void Reset() {
			if(Transformed == null){
				_innerMatrix.Reset();
				_transformMatrix.Reset();
				return;
			}
			TranformedEventArgs e = new TranformedEventArgs("ResetTransform", new object[]{_innerMatrix.Clone()}, MatrixOrder.Prepend);
			_innerMatrix.Reset();
			_transformMatrix.Reset();

			Transformed(this, e);
		}

		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼ÊÙ‚É float —‚ÌÄÝÃ°Õ±Ù‚𑂵‚½İÝÖ”‚Ə‡˜‚ðˆø”‚Æ‚µ‚ÄŽ‚¯æ‚èA³–ÊŒü‚«µÄÄÝÃ°Õ±Ù‚³‚¹‚é”½Œü‚«‚Ö‚Æİ•ÏŠ·‚·‚é‘‚́B
		/// </summary>
		/// <param name="angle">w’è‚·‚éÄÝÃ°Õ±Ù—Ê</param>
		public void Rotate(float angle) {
			Rotate(angle, MatrixOrder.Prepend);
		}

		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼ÊÙ‚É float —‚ÌÄÝÃ°Õ±Ù‚𑂵‚½İÝÖ”‚Ə‡˜‚ðˆø”‚Æ‚µ‚ÄŽ‚¯æ‚èA³–ÊŒü‚«µÄÄÝÃ°Õ±Ù‚³‚¹‚é”½Œü‚«‚Ö‚Æİ•ÏŠ·‚·‚é‘‚́B
		/// </summary>
		/// <param name="angle">w’è‚·‚éÄÝÃ°Õ±Ù—Ê</param>
		/// <param name="order">ielements ”z—ñ‚Ì‚«‚¾‚¯‚ÌÏ‚𑂵‚½İÝÖ”‚É‚İÃ°Ù‚·‚é‚©A–{“–‚ÌÏ‚𑂵‚½İÝÖ”‚É‚İÃ°Ù‚·‚é‚©‚ði elements ”z—ñ‚Ì–³‰»¯İÔ‘‚«‰»‚̖͂̑ҾÙj‚ð•\‚·Œİ¬Í¯ÄŠñ™•¶Žš‚̍\‘¢‘̔ƥÀ°ÄÞ</param>
		public void Rotate(float angle, MatrixOrder order) {
			_innerMatrix.Rotate(angle, order);
			_transformMatrix.Rotate(angle, order);

			if(Transformed == null){
				return;
			}
			TranformedEventArgs e = new TranformedEventArgs("RotateTransform", new object[]{angle}, order);

			Transformed(this, e);
		}

		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼ÊÙ‚É w’èÌߨįжس‚𑂵‚½İÝÖ”‚ð“K—p‚·‚éB
		/// </summary>
		/// <param name="scaleX">–ʐϗ¦ x-ŒüB</param>
		/// <param name="scaleY">–ʐϗ¦ y-Œü</param>
		public void Scale(float scaleX, float scaleY) {
			Scale(scaleX, scaleY, MatrixOrder.Prepend);
		}

		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼ÊÙ‚É w’èÌߨįжس‚𑂵‚½İÝÖ”‚ð“K—p‚·‚éB
		/// </summary>
		/// <param name="scaleX">–ʐϗ¦ x-ŒüB</param>
		/// <param name="scaleY">–ʐϗ¦ y-Œü</param>
		/// <param name="order">ielements ”z—ñ‚Ì‚«‚¾‚¯‚ÌÏ‚𑂵‚½İÝÖ”‚É‚İÃ°Ù‚·‚é‚©A–{“–‚ÌÏ‚𑂵‚½İÝÖ”‚É‚İÃ°Ù‚·‚é‚©‚ði elements ”z—ñ‚Ì–³‰»¯İÔ‘‚«‰»‚̖͂̑ҾÙj‚ð•\‚·Œİ¬Í¯ÄŠñ™•¶Žš‚̍\‘¢‘̔ƥÀ°ÄÞ</param>
		public void Scale(float scaleX, float scaleY, MatrixOrder order) {
			_innerMatrix.Scale(scaleX, scaleY, order);
			_transformMatrix.Scale(scaleX, scaleY, order);

			if(Transformed == null){
				return;
			}

			TranformedEventArgs e = new TranformedEventArgs("ScaleTransform", new object[]{scaleX, scaleY}, order);
			Transformed(this, e);
		}

		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼ÊÙ‚É w’è‚³‚ꂽƒIƒtƒZƒbƒg‚𑂵‚½İÝÖ”‚ð“K—p‚·‚éB
		/// </summary>
		/// <param name="offsetX">•½s ˆÚ“®ÌßÌö¯Ä x-Œü—ÊB</param>
		/// <param name="offsetY">•½s ˆÚ“®ÌßÌö¯Ä y-Œü—ÊB</param>
		public void Translate(float offsetX, float offsetY) {
			Translate(offsetX, offsetY, MatrixOrder.Prepend);
		}

		/// <summary>
		/// Œ»İ‚Ì ·ÄØ¼ÊÙ‚É w’è‚³‚ꂽƒIƒtƒZƒbƒg‚𑂵‚½İÝÖ”‚ð“K—p‚·‚éB
		/// </summary>
		/// <param name="offsetX">•½s ˆÚ“®ÌßÌö¯Ä x-Œü—ÊB</param>
		/// <param name="offsetY">•½s ˆÚ“®ÌßÌö¯Ä y-Œü—ÊB</param>
		/// <param name="order">ielements ”z—ñ‚Ì‚«‚¾‚¯‚ÌÏ‚𑂵‚½İÝÖ”‚É‚İÃ°Ù‚·‚é‚©A–{“–‚ÌÏ‚𑂵‚½İÝÖ”‚É‚İÃ°Ù‚·‚é‚©‚ði elements ”z—ñ‚Ì–³‰»¯İÔ‘‚«‰»‚̖͂̑ҾÙj‚ð•\‚·³‚̲а½¯Ä‚̍\‘¢‘̔ƥÀ°ÄÞB</param>
		public void Translate(float offsetX, float offsetY, MatrixOrder order) {
			_innerMatrix.Translate(offsetX, offsetY, order);
			_transformMatrix.Translate(offsetX, offsetY, order);

			if(Transformed == null){
				return;
			}

			TranformedEventArgs e = new TranformedEventArgs("TranslateTransform", new object[]{offsetX, offsetY}, order);
			Transformed(this, e);
		}

		internal void PageUnitScale(float scaleX, float scaleY){
			_innerMatrix.Scale(scaleX, scaleY, MatrixOrder.Prepend);

			if(Transformed == null){
				return;
			}

			TranformedEventArgs e = new TranformedEventArgs("PageUnitScale", new object[]{scaleX, scaleY}, MatrixOrder.Prepend);
			Transformed(this, e);
		}

		public void Dispose(){
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing){
			if(disposed == false){
				if(disposing){
					//ƒ}ƒlƒ[ƒW ƒŠƒ\ Ú°ºÞ‘¤‚Ìó‘Ô‚ðÌſèä‰ðœ‚·‚é(ÌÙ¾¯ŽÀ‘•‚ª•K—v‚Æ‚³‚ê‚éÒ°ÊßÀÞ)B
					_innerMatrix.Dispose();
					_transformMatrix.Dispose();
				}
			}
			disposed = true;
		}

		~Matrix(){
			Dispose(false);
		}
	}

}
