/*
 * Keeps two System.Drawing matrices that receive the same multiply, rotate, scale and translate
 * operations, and after each change raises Transformed with the operation name, its arguments and
 * the order, so a listener can replay the step elsewhere. The public getters read
 * _transformMatrix, while _innerMatrix also receives PageUnitScale, so the two differ once that
 * internal method has been called. Reset clears both, and when a listener is attached it first
 * captures the inner matrix in the event arguments. Clone copies both matrices so copy and
 * original change independently, and Dispose releases both.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Drawing2D = System.Drawing.Drawing2D;


namespace JalvoRia.PDF.Drawing {
	/// <summary>
	/// System.Drawing.Drawing2D.Matrix に似せた行列。変換するたびに Transformed イベントを出す。
	/// </summary>
	public class Matrix : ICloneable, IDisposable {
		/// <summary>
		/// Signature of Transformed handlers; the arguments carry enough to repeat the change on
		/// another target.
		/// </summary>
		public delegate void TransformEventHandler(object sender, TranformedEventArgs e);

		/// <summary>
		/// Describes one change: the operation name (such as "RotateTransform"), its arguments in
		/// call order, and the MatrixOrder used.
		/// </summary>
		public class TranformedEventArgs : EventArgs
		{
			private string _transType;
			private object[] _parameters;
			private MatrixOrder _order;

			public TranformedEventArgs(string transform, object[] parameters, MatrixOrder order) {
				_transType = transform;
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

		/// <summary>
		/// Raised after every change; with no handler attached the methods only update the
		/// matrices.
		/// </summary>
		public event TransformEventHandler Transformed;

		/// <summary>
		/// Receives every operation including PageUnitScale; Multiply(Matrix, order) reads this one
		/// from the other matrix, so page-unit scaling carries over.
		/// </summary>
		private Drawing2D.Matrix _innerMatrix;

		/// <summary>
		/// Receives every operation except PageUnitScale; Elements, offsets, IsIdentity and
		/// TransformMatrix all report this one.
		/// </summary>
		private Drawing2D.Matrix _transformMatrix;

		private bool disposed;

		public Matrix(){
			_transformMatrix = new Drawing2D.Matrix();
			_innerMatrix = new Drawing2D.Matrix();
		}

		public Matrix(float m11, float m12, float m21, float m22, float dx, float dy)
			: this() {
			// No handler can be attached during construction, so no event keeps a reference to
			// this temporary and it can be disposed right after.
			Drawing2D.Matrix matrix = new Drawing2D.Matrix(m11, m12, m21, m22, dx, dy);
			this.Multiply(matrix, MatrixOrder.Prepend);
			matrix.Dispose();
		}

		/// <summary>
		/// The passed matrix is only read; the caller still owns and disposes it.
		/// </summary>
		public Matrix(Drawing2D.Matrix matrix) : this() {
			this.Multiply(matrix, MatrixOrder.Prepend);
		}

		public float[] Elements{
			// Callers get their own array, so editing it leaves the matrix unchanged.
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
			// Returns a new Matrix the caller must dispose; changes to it do not reach this
			// object.
			get { return _transformMatrix.Clone(); }
		}

		/// <summary>
		/// 同じ変換を持つ新しい Matrix を返す。内部の行列は複製し、元の Matrix と共有しない。
		/// </summary>
		/// <returns>この Matrix の複製</returns>
		public object Clone() {
			Matrix matrix = (Matrix)this.MemberwiseClone();
			matrix._innerMatrix = _innerMatrix.Clone();
			matrix._transformMatrix = _transformMatrix.Clone();
			return matrix;
		}


		/// <summary>
		/// この行列に指定した行列を掛ける。
		/// </summary>
		/// <param name="matrix">掛ける行列</param>
		public void Multiply(Matrix matrix) {
			Multiply(matrix, MatrixOrder.Prepend);
		}

		/// <summary>
		/// この行列に指定した行列を掛ける。
		/// </summary>
		/// <param name="matrix">掛ける行列</param>
		public void Multiply(Drawing2D.Matrix matrix) {
			Multiply(matrix, MatrixOrder.Prepend);
		}

		/// <summary>
		/// この行列に指定した行列を掛ける。
		/// </summary>
		/// <param name="matrix">掛ける行列</param>
		/// <param name="order">行列を掛ける順序</param>
		public void Multiply(Matrix matrix, MatrixOrder order) {
			// Combines with the other's inner matrix, including any page-unit scale it holds; the
			// clone is also the object handed to listeners in the event parameters.
			Multiply(matrix._innerMatrix.Clone(), order);
		}

		/// <summary>
		/// この行列に指定した行列を掛ける。
		/// </summary>
		/// <param name="matrix">掛ける行列</param>
		/// <param name="order">行列を掛ける順序</param>
		public void Multiply(Drawing2D.Matrix matrix, MatrixOrder order) {
			_innerMatrix.Multiply(matrix, order);
			_transformMatrix.Multiply(matrix, order);

			if(Transformed == null){
				return;
			}

			// The event carries the very matrix that was multiplied, so a listener sees the same
			// object the caller passed.
			TranformedEventArgs e = new TranformedEventArgs("MultiplyTransform", new object[]{matrix}, order);
			Transformed(this, e);
		}

		/// <summary>
		/// 単位行列に戻す。
		/// </summary>
		public void Reset() {
			if(Transformed == null){
				_innerMatrix.Reset();
				_transformMatrix.Reset();
				return;
			}
			// The arguments are built before the reset so they hold the inner matrix as it was,
			// letting a listener know what was cleared.
			TranformedEventArgs e = new TranformedEventArgs("ResetTransform", new object[]{_innerMatrix.Clone()}, MatrixOrder.Prepend);
			_innerMatrix.Reset();
			_transformMatrix.Reset();

			Transformed(this, e);
		}

		/// <summary>
		/// 原点を中心にした回転を適用する。
		/// </summary>
		/// <param name="angle">回転の角度(度)</param>
		public void Rotate(float angle) {
			Rotate(angle, MatrixOrder.Prepend);
		}

		/// <summary>
		/// 原点を中心にした回転を適用する。
		/// </summary>
		/// <param name="angle">回転の角度(度)</param>
		/// <param name="order">回転を適用する順序</param>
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
		/// 拡大縮小を適用する。
		/// </summary>
		/// <param name="scaleX">x 方向の拡大率</param>
		/// <param name="scaleY">y 方向の拡大率</param>
		public void Scale(float scaleX, float scaleY) {
			Scale(scaleX, scaleY, MatrixOrder.Prepend);
		}

		/// <summary>
		/// 拡大縮小を適用する。
		/// </summary>
		/// <param name="scaleX">x 方向の拡大率</param>
		/// <param name="scaleY">y 方向の拡大率</param>
		/// <param name="order">拡大縮小を適用する順序</param>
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
		/// 平行移動を適用する。
		/// </summary>
		/// <param name="offsetX">x 方向の移動量</param>
		/// <param name="offsetY">y 方向の移動量</param>
		public void Translate(float offsetX, float offsetY) {
			Translate(offsetX, offsetY, MatrixOrder.Prepend);
		}

		/// <summary>
		/// 平行移動を適用する。
		/// </summary>
		/// <param name="offsetX">x 方向の移動量</param>
		/// <param name="offsetY">y 方向の移動量</param>
		/// <param name="order">平行移動を適用する順序</param>
		public void Translate(float offsetX, float offsetY, MatrixOrder order) {
			_innerMatrix.Translate(offsetX, offsetY, order);
			_transformMatrix.Translate(offsetX, offsetY, order);

			if(Transformed == null){
				return;
			}

			TranformedEventArgs e = new TranformedEventArgs("TranslateTransform", new object[]{offsetX, offsetY}, order);
			Transformed(this, e);
		}

		/// <summary>
		/// Scales only the inner matrix, so the public getters do not show it. Example: on an
		/// identity matrix, after PageUnitScale(2, 2) Elements still reads identity while the inner
		/// matrix holds a scale of 2.
		/// </summary>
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

		/// <summary>
		/// On the finalizer path (disposing false) the wrapped matrices are left alone; the flag is
		/// set on either path so a second call does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing){
			if(disposed == false){
				if(disposing){
					// マネージ リソースを解放する。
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
