/*
 * Static helpers: a six-character random id and a scratch folder named with it, ordering of curve
 * lists into connected chains with merging of collinear lines, and an AssemblyResolve hook that
 * loads missing assemblies from the add-in's own folder. RevitCurveArrangeModel uses IsOnLine and
 * Plinerenge_CombineLinear for its merge step. DllAdd hooks the handler and DllRemove unhooks the
 * same static method, so the two work as a pair.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RevitToolkit
{
    class CommonUtil
    {
        public static string makeUuid()
        {
            return NanoidDotNet.Nanoid.Generate(Localize.UuidAlphabet, 6);
        }

        public static string ChildFolder()
        {
            string scriptDllpath = Path.GetTempPath();
            // GetTempPath ends with a separator, so GetParent yields the Temp folder itself and
            // .Parent yields its parent: for X:\Base\Temp\ the new folder is X:\Base\wjtks
            // followed by six id characters.
            string toolPath = Directory.GetParent(scriptDllpath).Parent.FullName; // Temp의 부모 폴더

            string childFolderPath = Path.Combine(toolPath, "wjtks" + makeUuid());
            Directory.CreateDirectory(childFolderPath);

            return childFolderPath;
        }

        public static List<Curve> RevitCurveArrangeModel(List<Curve> curver)
        {
            List<Curve> _CurveList = new List<Curve>();

            // Fewer than two curves give null rather than a list.
            if (curver.Count <= 1)
            {
                return null;
            }

            // If the first curve's start touches either end of the second, the first is reversed
            // so it ends where the chain continues: A (0,0)-(1,0) and B (0,0)-(2,1) make A run
            // (1,0)-(0,0).
            if (curver[0].GetEndPoint(0).IsAlmostEqualTo(curver[1].GetEndPoint(0)) || (curver[0].GetEndPoint(0).IsAlmostEqualTo(curver[1].GetEndPoint(1))))
            {
                curver[0] = curver[0].CreateReversed();
            }

            //한직선상에 있을경우
            //直線上にある場合
            for (int index = 0; index < curver.Count - 1; index++)
            {
                Curve curve0 = curver[index];
                Curve curve1 = curver[index + 1];

                // IsOnLine tests the infinite line through curve0, so collinear Lines merge
                // whether they overlap, touch or have a gap between them.
                if (curve0 is Line && curve1 is Line && IsOnLine(curve1.GetEndPoint(0), curve0) && IsOnLine(curve1.GetEndPoint(1), curve0))
                {
                    Line uniteLine = Plinerenge_CombineLinear(curve0 as Line, curve1 as Line); // 병합 라인 생성
                    curver[index] = uniteLine; // 첫번째 라인교체
                    curver.RemoveAt(index + 1); // 두번째 라인 삭제
                    // Restarting at -1 lets the loop's increment resume at 0, so newly adjacent
                    // pairs, pair 0-1 among them, are merged too.
                    index = -1;
                }
            }

            // The caller's list is changed in place: curves are replaced and removed, and the list
            // is empty when the method returns.
            _CurveList.Add(curver[0]); // 첫번째 라인 삽입
            curver.RemoveAt(0); // 삭제

            // Each pass attaches one curve whose start or end meets the last chained end; reversed
            // curves keep the chain directed. When a pass attaches none, the first remaining curve
            // starts the next chain, so several loops follow one another.
            while (curver.Count > 0)
            {
                Curve 비교대상 = _CurveList[_CurveList.Count - 1];
                int nCount = curver.Count;
                for (var n = 0; n < curver.Count; n++)
                {
                    Curve curve = curver[n];
                    // Example: the last chained curve ends at (1,0) and the candidate runs
                    // (1,1)-(1,0); their ends match, so the candidate is added reversed as
                    // (1,0)-(1,1).
                    if (curve.GetEndPoint(1).IsAlmostEqualTo(비교대상.GetEndPoint(1))) // 기준 라인의 끝점이 대상라인의 끝점과 같을 경우
                    {
                        _CurveList.Add(curve.CreateReversed()); // 기준라인에 뒤집은 대상라인을 추가
                        curver.RemoveAt(n); // 대상라인 삭제
                        break;
                    }
                    else if (curve.GetEndPoint(0).IsAlmostEqualTo(비교대상.GetEndPoint(1)))
                    {
                        _CurveList.Add(curve); // 기준라인에 대상라인을 추가
                        curver.RemoveAt(n); // 대상라인 삭제
                        break;
                    }
                }

                if (curver.Count == nCount)
                {
                    _CurveList.Add(curver[0]);
                    curver.RemoveAt(0);
                }
            }

            return _CurveList;
        }

        public static void DllAdd()
        {
            AppDomain.CurrentDomain.AssemblyResolve += rvtDllAssemblyResolve;
        }

        public static void DllRemove()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= rvtDllAssemblyResolve;
        }



        /// <summary>
        /// AssemblyResolve
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private static Assembly rvtDllAssemblyResolve(object sender, ResolveEventArgs args)
        {

            // Keeps the simple name of a full name: "Foo, Culture=neutral, PublicKeyToken=null"
            // gives "Foo".
            string dllName = args.Name.Split(',')[0];

            return CustomAssemblyResolve(dllName);
        }


        private static Assembly CustomAssemblyResolve(string dllName)
        {

            Assembly thisExecutingAssembly = Assembly.GetAssembly(typeof(RevitUtils));
            var dllDir = new DirectoryInfo(Path.GetDirectoryName(thisExecutingAssembly.Location));
            // This is a case-insensitive substring match on file names in the folder of the
            // assembly that holds RevitUtils, and the first hit in GetFiles order wins: "Nano"
            // would match NanoidDotNet.dll.
            var 찾은거 = dllDir.GetFiles("*.dll").FirstOrDefault(x => Path.GetFileNameWithoutExtension(x.Name).ToLower().Contains(dllName.ToLower()));


            if (찾은거 == null)
            {
                // Returning null lets resolution fail or pass to another handler.
                return null;
            }
            else
            {
                return Assembly.LoadFile(찾은거.FullName);
            }
        }



        static public bool IsOnLine(XYZ compare, Curve lineCurve)
        {
            XYZ start = lineCurve.GetEndPoint(0);
            XYZ end = lineCurve.GetEndPoint(1);


            // The cross product of the segment direction and the vector to the point is zero only
            // when the three points are collinear: start (0,0,0), end (2,0,0) and compare (5,0,0)
            // give zero, so points beyond the segment also count as on it.
            var slopFirst = end - start;
            var slopSecond = compare - start;
            var result = slopFirst.CrossProduct(slopSecond);


            return result.IsZeroLength();
        }
        /// <summary>
        /// 라인 병합 처리
        /// </summary>
        /// <param name="baseLine"></param> 
        /// <param name="appendingLine"></param> 
        /// <returns></returns>
        static public Line Plinerenge_CombineLinear(Line baseLine, Line appendingLine)
        {
            if (baseLine == null || appendingLine == null)
            {
                throw new ArgumentException(Localize.ErrorNonLine);
            }

            // Both endpoints of appendingLine must be collinear with baseLine, otherwise an
            // ArgumentException is thrown; null lines throw too.
            if (!CommonUtil.IsOnLine(appendingLine.GetEndPoint(0), baseLine) || !CommonUtil.IsOnLine(appendingLine.GetEndPoint(1), baseLine))
            {
                throw new ArgumentException(Localize.ErrorCanNotMergeLine);
            }

            // 포인트 1
            XYZ startP1 = baseLine.GetEndPoint(0);
            XYZ endP1 = baseLine.GetEndPoint(1);

            // 포인트 2
            XYZ startP2 = appendingLine.GetEndPoint(0);
            XYZ endP2 = appendingLine.GetEndPoint(1);

            // 나온 거리 값들을 비교해서 제일 먼곳 한쌍을 선 병합 처리하여 반환             
            var StartP1toP2 = startP1.DistanceTo(startP2);
            var StartP1toE2 = startP1.DistanceTo(endP2);

            var EndP1toP2 = endP1.DistanceTo(startP2);
            var EndP1toE2 = endP1.DistanceTo(endP2);

            // The farthest endpoint pair spans both lines: (0,0)-(1,0) and (1,0)-(3,0) give
            // distances 1, 3, 0 and 2, so the result is (0,0)-(3,0). On a tie the first matching
            // branch wins.
            double max = (new double[] { StartP1toP2, StartP1toE2, EndP1toP2, EndP1toE2 }).Max();

            if (max == StartP1toP2)
            {
                // startP1 , startP2
                Line ribbonLine = Line.CreateBound(startP1, startP2);
                return ribbonLine;
            }
            else if (max == StartP1toE2)
            {
                // startP1 , endP2
                Line ribbonLine = Line.CreateBound(startP1, endP2);
                return ribbonLine;
            }
            else if (max == EndP1toP2)
            {
                // endP1 , startP2
                Line ribbonLine = Line.CreateBound(endP1, startP2);
                return ribbonLine;
            }
            else
            {
                // endP1 , endP2
                Line ribbonLine = Line.CreateBound(endP1, endP2);
                return ribbonLine;
            }


        }
    }
}
