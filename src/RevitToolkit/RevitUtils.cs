/*
 * Places an image file as an image instance in the document's active view within one transaction,
 * scales it and rotates it about a vertical axis through the placement point, then deletes the
 * source file. If Revit rejects the placement, a message box is shown and the transaction rolls
 * back.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using System;
using System.Linq;
using System.Windows;

namespace RevitToolkit
{
    /// <summary>
    /// 개별적으로 쓰는 메서드라서 public으로 했음
    /// </summary>
    public static class RevitUtils
    {

        private static string Copymake_lable = "표면적 표시";
        private static string Copymake_tran = "표면적 텍스트 생성";
        private static string MessageTitle = "생성 에러 발생";


        public static void ImageRegionInsert(Document doc, string path, XYZ point, double 각도)
        {

           

            // The file is deleted once the transaction method returns, whether it committed or
            // rolled back; an exception escaping that method skips the delete.
            ImageRegionInsertTransaction(doc, path, point, 각도);
            System.IO.File.Delete(path);
        }


        /// <summary>
        /// 이미지를 지정한 위치에 삽입하고 회전
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="path"></param>
        /// <param name="point"></param>
        /// <param name="각도"></param>
        private static void ImageRegionInsertTransaction(Document doc, string path, XYZ point, double 각도)
        {            

            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start(Copymake_tran);
                // 트랙잭션 시작


                ImageTypeOptions imageTypeOption = new ImageTypeOptions(path, false, ImageTypeSource.Import);
                ImageType imageType = ImageType.Create(doc, imageTypeOption);


                ImagePlacementOptions imagePlacementOptions = new ImagePlacementOptions(point, BoxPlacement.Center);
                ImageInstance imageInstance = null;
                try
                {
                  
                     imageInstance = ImageInstance.Create(doc, doc.ActiveView, imageType.Id, imagePlacementOptions);

                }
                catch (Autodesk.Revit.Exceptions.ArgumentException e)
                {
                    // Matching Revit's message text separates an unsupported active view from
                    // other argument errors, which are shown with their type and message.
                    if (e.Message.Contains("The active view does not support the current operation"))
                    {

                        MessageBox.Show(Localize.ImageMakeError);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Localize.ImageMakeError1, e.GetType(),
                                                            e.Message),
                                                              MessageTitle);
                    }
                   
                    // Rolling back also undoes the ImageType created above, so a failed placement
                    // leaves no new type in the document.
                    transaction.RollBack();
                    return;

                }
                if(imageInstance != null)
                {
                    imageInstance.HeightScale = 710;
                    imageInstance.WidthScale = 710;


                    // The factor equals π/180, so 각도 is taken in degrees: 90 gives about 1.5708
                    // radians, the unit Location.Rotate uses.
                    double 회전각도 = 0.017453292519943295 * 각도;


                    imageInstance.Location.Rotate(Line.CreateBound(point, point + XYZ.BasisZ), 회전각도);
                }
              

                // 트랙잭션 커밋
                transaction.Commit();




            }

        }
    }
}
