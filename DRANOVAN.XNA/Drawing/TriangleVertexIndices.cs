/*
 * Holds the three vertex indices of one triangle, set together by the constructor.
 */
namespace DRANOVAN.XNA.Drawing
{
    public struct TriangleVertexIndices
    {
        public int A;
        public int B;
        public int C;

        public TriangleVertexIndices(int a, int b, int c)
        {
            A = a;
            B = b;
            C = c;
        }
    }
}
