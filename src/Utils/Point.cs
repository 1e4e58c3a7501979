namespace Utils
{
    /// <summary>
    /// Integer grid position: X is the column and Y the row. The default value and Empty are (0, 0).
    /// </summary>
    public struct Point
    {
        public static readonly Point Empty = new Point();

        private int _x;
        private int _y;

        public Point(int x, int y)
        {
            _x = x;
            _y = y;
        }

        public int X { get { return _x; } set { _x = value; } }
        public int Y { get { return _y; } set { _y = value; } }

        /// <summary>
        /// Moves the point by the given amounts.
        /// </summary>
        public void Offset(int dx, int dy)
        {
            _x += dx;
            _y += dy;
        }

        public static bool operator ==(Point left, Point right)
        {
            return left._x == right._x && left._y == right._y;
        }

        public static bool operator !=(Point left, Point right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Point && this == (Point)obj;
        }

        public override int GetHashCode()
        {
            return _x * 31 + _y;
        }

        public override string ToString()
        {
            return "{X=" + _x + ",Y=" + _y + "}";
        }
    }
}
