/*
 * Stores and reads the review data attached to captured images through one data context, which the
 * constructor takes from Repository.DataContext. That data covers arrow, ellipse and text
 * annotations, disc and cup outlines, lesion regions, the pupil region, JSON-serialized analysis
 * results, and the image, visit, spooler, worklist, device and patient rows they relate to. Read
 * methods map entity rows onto model objects and use Conversions to turn stored strings back into
 * points, rectangles and objects. Write methods either add a new entity or change properties on a
 * loaded one, then call SaveChanges. Many methods catch exceptions and report failure as false,
 * null, -1 or an empty object, while others let exceptions reach the caller. GetImageDetails and
 * GetAllImageDetails call the disc and cup, lesion and pupil readers once for each image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Persistance;
using Dorvetec.Trinethra.Persistance.Entities;
using Dorvetec.Trinethra.Util;
using Newtonsoft.Json;


namespace Dorvetec.Trinethra.Repositories.Db
{
    public partial class ReviewRepository : IReviewRepository
    {
        /// <summary>
        /// The context used by every method except GetVisitDetails and GetDeviceNumber. The update
        /// methods load an entity through it, change its properties and then call SaveChanges
        /// without adding it again, so they depend on this same instance having loaded the entity.
        /// </summary>
        TrinethraDbContext context;
        public ReviewRepository()
        {
            // The context is taken from Repository.DataContext rather than constructed here, and
            // whatever that property returns is kept for the lifetime of this repository instance.
            context = Repository.DataContext;
        }

        /// <summary>
        /// Returns the arrow annotations stored for one image as view models. The stored
        /// AnnotationArrowID is carried into ArrowID so that a later UpdateArrows or DeleteArrow
        /// call can find the same row again. An image with no arrows gives an empty list, and there
        /// is no try block, so a query failure reaches the caller.
        /// </summary>
        public List<ArrowAnnotationElements> GetArrows(int imageID)
        {
            List<ArrowAnnotationElements> arrows = new List<ArrowAnnotationElements>();
            // ToList runs the query once and loads every arrow row for the image before any
            // mapping starts.
            List<AnnotationArrowEntity> arrowAnnotations = context.ArrowAnnotationDetails.Where(v => v.ImageID == imageID).ToList();
            if (arrowAnnotations != null && arrowAnnotations.Count > 0)
            {
                foreach (AnnotationArrowEntity item in arrowAnnotations)
                {
                    arrows.Add(new ArrowAnnotationElements
                    {
                        ArrowID = item.AnnotationArrowID,
                        Width = item.Width,
                        Height = item.Height,
                        PositionTop = item.PositionTop,
                        Angle = item.Angle,
                        CenterX = item.CenterX,
                        CenterY = item.CenterY,
                        PositionLeft = item.PositionLeft
                    });
                }
            }
            // The list is always a new instance, so callers receive an empty list rather than null
            // when nothing matched.
            return arrows;
        }
        /// <summary>
        /// Works the same way as GetArrows, but for ellipse rows. The stored AnnotationEllipseID is
        /// carried as EllipseID for later updates and deletes, and an empty list is returned when
        /// the image has no ellipses.
        /// </summary>
        public List<EllipseAnnotationElements> GetEllipses(int imageID)
        {
            List<EllipseAnnotationElements> ellipses = new List<EllipseAnnotationElements>();
            List<AnnotationEllipseEntity> ellipseAnnotations = context.EllipseAnnotationDetails.Where(v => v.ImageID == imageID).ToList();
            if (ellipseAnnotations != null && ellipseAnnotations.Count > 0)
            {
                foreach (AnnotationEllipseEntity item in ellipseAnnotations)
                {
                    ellipses.Add(new EllipseAnnotationElements
                    {
                        EllipseID = item.AnnotationEllipseID,
                        Width = item.Width,
                        Height = item.Height,
                        PositionTop = item.PositionTop,
                        PositionLeft = item.PositionLeft,
                        Angle = item.Angle,
                        CenterX = item.CenterX,
                        CenterY = item.CenterY
                    });
                }
            }
            return ellipses;
        }
        /// <summary>
        /// Works the same way as GetArrows, but for text rows. It also copies the stored
        /// AnnotationText into Text, and TextID carries the row id that UpdateTexts and DeleteText
        /// match on.
        /// </summary>
        public List<TextAnnotationElements> GetTexts(int imageID)
        {
            List<TextAnnotationElements> texts = new List<TextAnnotationElements>();
            List<AnnotationTextEntity> textAnnotations = context.TextAnnotationDetails.Where(v => v.ImageID == imageID).ToList();
            if (textAnnotations != null && textAnnotations.Count > 0)
            {
                foreach (AnnotationTextEntity item in textAnnotations)
                {
                    texts.Add(new TextAnnotationElements
                    {
                        TextID = item.AnnotationTextID,
                        Text = item.AnnotationText,
                        Width = item.Width,
                        Height = item.Height,
                        PositionTop = item.PositionTop,
                        Angle = item.Angle,
                        CenterX = item.CenterX,
                        CenterY = item.CenterY,
                        PositionLeft = item.PositionLeft
                    });
                }
            }
            return texts;
        }

        /// <summary>
        /// Saves the image's arrow list and returns true, or false if any step throws. The path
        /// taken depends only on whether the image already has at least one stored arrow. With
        /// none, every item is inserted and the items' ArrowID values are ignored. With one or
        /// more, each item is matched by ArrowID and is updated when found or inserted when not.
        /// Stored arrows that are missing from the list are left in place; DeleteArrow removes them
        /// one id at a time.
        /// </summary>
        public bool UpdateArrows(ImageDetails image)
        {
            try
            {
                AnnotationArrowEntity ArrowEntity = new AnnotationArrowEntity();
                // This checks only whether any arrow row exists for the image. The single row
                // FirstOrDefault returns decides the branch below and is not used otherwise.
                AnnotationArrowEntity existingarrow = context.ArrowAnnotationDetails.Where(v => v.ImageID == image.ImageId).FirstOrDefault();

                if (existingarrow == null)
                {
                    // If image.ArrowAnnotation is null, the foreach throws here and the catch
                    // turns that into a false result.
                    foreach (ArrowAnnotationElements item in image.ArrowAnnotation)
                    {
                        ArrowEntity = new AnnotationArrowEntity
                        {
                            Width = item.Width,
                            Height = item.Height,
                            PositionTop = item.PositionTop,
                            PositionLeft = item.PositionLeft,
                            Angle = item.Angle,
                            CenterX = item.CenterX,
                            CenterY = item.CenterY,
                            ImageID = image.ImageId
                        };
                        context.ArrowAnnotationDetails.Add(ArrowEntity);

                    }
                    // The ids assigned to new rows on save are not written back into
                    // image.ArrowAnnotation. To save the same list again, callers should reload it
                    // through GetArrows so each item carries its stored id. Otherwise the next
                    // call takes the update branch, finds no row for the unsaved ids and inserts
                    // those items again.
                    context.SaveChanges();
                    return true;
                }
                else
                {
                    foreach (ArrowAnnotationElements item in image.ArrowAnnotation)
                    {
                        // Matching uses the id alone, not the image. For example, an item with
                        // ArrowID 12 updates row 12 wherever that row belongs, and the ImageID
                        // assignment below then moves the row to this image. An id that matches no
                        // row falls into the insert branch.
                        AnnotationArrowEntity existinganArrow = context.ArrowAnnotationDetails.Where(v => v.AnnotationArrowID == item.ArrowID).FirstOrDefault();
                        if (existinganArrow != null)
                        {
                            existinganArrow.Width = item.Width;
                            existinganArrow.Height = item.Height;
                            existinganArrow.PositionTop = item.PositionTop;
                            existinganArrow.PositionLeft = item.PositionLeft;
                            existinganArrow.ImageID = image.ImageId;
                            existinganArrow.Angle = item.Angle;
                            existinganArrow.CenterX = item.CenterX;
                            existinganArrow.CenterY = item.CenterY;
                            // Each matched update is saved at once. That save also commits any
                            // inserts added earlier in the loop, because SaveChanges writes every
                            // pending change in the context.
                            context.SaveChanges();
                        }
                        else
                        {
                            ArrowEntity = new AnnotationArrowEntity
                            {
                                Width = item.Width,
                                Height = item.Height,
                                PositionTop = item.PositionTop,
                                PositionLeft = item.PositionLeft,
                                Angle = item.Angle,
                                CenterX = item.CenterX,
                                CenterY = item.CenterY,
                                ImageID = image.ImageId
                            };
                            context.ArrowAnnotationDetails.Add(ArrowEntity);
                        }
                    }
                    // This commits the inserts made after the last matched update. When every item
                    // matched, there is nothing left to save here.
                    context.SaveChanges();
                    return true;
                }
            }
            catch (Exception)
            {
                // An exception part way through the loop is reported only as false. Rows already
                // committed by the SaveChanges calls inside the loop stay in the database.
                return false;
            }
        }
        /// <summary>
        /// Follows the same pattern as UpdateArrows for ellipse annotations. The branch depends on
        /// whether the image has any stored ellipse. In the update branch items are matched by
        /// EllipseID and unmatched items are inserted. Rows are never removed here, and any
        /// exception is returned as false.
        /// </summary>
        public bool UpdateEllipses(ImageDetails image)
        {
            try
            {
                AnnotationEllipseEntity EllipseEntity = new AnnotationEllipseEntity();
                // The existence check covers the whole image; the row it finds is not used beyond
                // choosing the branch.
                AnnotationEllipseEntity existingellipse = context.EllipseAnnotationDetails.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
                if (existingellipse == null)
                {
                    foreach (EllipseAnnotationElements item in image.EllipseAnnotation)
                    {
                        EllipseEntity = new AnnotationEllipseEntity
                        {
                            Width = item.Width,
                            Height = item.Height,
                            PositionTop = item.PositionTop,
                            PositionLeft = item.PositionLeft,
                            Angle = item.Angle,
                            CenterX = item.CenterX,
                            CenterY = item.CenterY,
                            ImageID = image.ImageId
                        };
                        context.EllipseAnnotationDetails.Add(EllipseEntity);

                    }
                    context.SaveChanges();
                    return true;
                }
                else
                {
                    foreach (EllipseAnnotationElements item in image.EllipseAnnotation)
                    {
                        // The lookup is by EllipseID only. The ImageID assignment below re-homes a
                        // matched row to this image even if it was stored under another one.
                        AnnotationEllipseEntity existinganellipse = context.EllipseAnnotationDetails.Where(v => v.AnnotationEllipseID == item.EllipseID).FirstOrDefault();
                        if (existinganellipse != null)
                        {
                            existinganellipse.Width = item.Width;
                            existinganellipse.Height = item.Height;
                            existinganellipse.PositionTop = item.PositionTop;
                            existinganellipse.PositionLeft = item.PositionLeft;
                            existinganellipse.Angle = item.Angle;
                            existinganellipse.CenterX = item.CenterX;
                            existinganellipse.CenterY = item.CenterY;
                            existinganellipse.ImageID = image.ImageId;
                            // Saving inside the loop also commits any ellipse inserts queued
                            // earlier in the same loop.
                            context.SaveChanges();
                        }
                        else
                        {
                            EllipseEntity = new AnnotationEllipseEntity
                            {
                                Width = item.Width,
                                Height = item.Height,
                                PositionTop = item.PositionTop,
                                PositionLeft = item.PositionLeft,
                                Angle = item.Angle,
                                CenterX = item.CenterX,
                                CenterY = item.CenterY,
                                ImageID = image.ImageId
                            };
                            context.EllipseAnnotationDetails.Add(EllipseEntity);
                        }
                    }
                    context.SaveChanges();
                    return true;
                }
            }
            catch (Exception)
            {
                // Saves already made inside the loop are not undone when a later item fails.
                return false;
            }
        }
        /// <summary>
        /// Follows the same pattern as UpdateArrows for text annotations, and also stores the
        /// annotation string. The branch depends on whether the image has any text row. Matching is
        /// by TextID, unmatched items are inserted, rows missing from the list are kept, and any
        /// exception gives false.
        /// </summary>
        public bool UpdateTexts(ImageDetails image)
        {
            try
            {
                AnnotationTextEntity TextEntity = new AnnotationTextEntity();
                AnnotationTextEntity existingtext = context.TextAnnotationDetails.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
                if (existingtext == null)
                {
                    foreach (TextAnnotationElements item in image.TextAnnotation)
                    {
                        TextEntity = new AnnotationTextEntity
                        {
                            AnnotationText = item.Text,
                            Width = item.Width,
                            Height = item.Height,
                            PositionTop = item.PositionTop,
                            PositionLeft = item.PositionLeft,
                            Angle = item.Angle,
                            CenterX = item.CenterX,
                            CenterY = item.CenterY,
                            ImageID = image.ImageId
                        };
                        context.TextAnnotationDetails.Add(TextEntity);

                    }
                    context.SaveChanges();
                    return true;
                }
                else
                {
                    foreach (TextAnnotationElements item in image.TextAnnotation)
                    {
                        // A TextID from an item that was never saved matches no row, so that item
                        // is inserted as a new text annotation.
                        AnnotationTextEntity existingText = context.TextAnnotationDetails.Where(v => v.AnnotationTextID == item.TextID).FirstOrDefault();
                        if (existingText != null)
                        {
                            existingText.ImageID = image.ImageId;
                            existingText.AnnotationText = item.Text;
                            existingText.Width = item.Width;
                            existingText.Height = item.Height;
                            existingText.PositionTop = item.PositionTop;
                            existingText.PositionLeft = item.PositionLeft;
                            existingText.Angle = item.Angle;
                            existingText.CenterX = item.CenterX;
                            existingText.CenterY = item.CenterY;
                            context.SaveChanges();
                        }
                        else
                        {
                            // A fresh entity is built for each unmatched item, so each one becomes
                            // its own row when the context is next saved.
                            AnnotationTextEntity Text = new AnnotationTextEntity
                            {
                                ImageID = image.ImageId,
                                AnnotationText = item.Text,
                                Width = item.Width,
                                Height = item.Height,
                                PositionTop = item.PositionTop,
                                Angle = item.Angle,
                                CenterX = item.CenterX,
                                CenterY = item.CenterY,
                                PositionLeft = item.PositionLeft
                            };
                            context.TextAnnotationDetails.Add(Text);
                        }
                    }
                    context.SaveChanges();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Deletes one text annotation by its id. True is returned both when a row was removed and
        /// when no row had that id. False means only that the query or the save threw.
        /// </summary>
        public bool DeleteText(int textId)
        {
            try
            {
                AnnotationTextEntity text = context.TextAnnotationDetails.Where(t => t.AnnotationTextID == textId).FirstOrDefault();
                if (text != null)
                {
                    // The entity was loaded through this same context. Remove marks it for
                    // deletion, and SaveChanges issues the delete.
                    context.TextAnnotationDetails.Attach(text);
                    context.TextAnnotationDetails.Remove(text);
                    context.SaveChanges();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes one ellipse annotation by id. True is returned whether or not a row existed, and
        /// false only when an exception is caught.
        /// </summary>
        public bool DeleteEllipse(int ellipseId)
        {
            try
            {
                AnnotationEllipseEntity Ellipse = context.EllipseAnnotationDetails.Where(v => v.AnnotationEllipseID == ellipseId).FirstOrDefault();
                if (Ellipse != null)
                {
                    context.EllipseAnnotationDetails.Attach(Ellipse);
                    context.EllipseAnnotationDetails.Remove(Ellipse);
                    context.SaveChanges();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes one arrow annotation by id. A missing row still gives true, and false is
        /// returned only on an exception.
        /// </summary>
        public bool DeleteArrow(int arrowId)
        {
            try
            {
                AnnotationArrowEntity Arrow = context.ArrowAnnotationDetails.Where(v => v.AnnotationArrowID == arrowId).FirstOrDefault();
                if (Arrow != null)
                {
                    context.ArrowAnnotationDetails.Attach(Arrow);
                    context.ArrowAnnotationDetails.Remove(Arrow);
                    context.SaveChanges();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the disc and cup outline for an image into the row found for that image, creating
        /// the row when none exists. Point lists are stored as strings through
        /// Conversions.PointtoStringConversion, and GetImageDiscandCupDetails reads them back with
        /// StringtoListConvertion, so the two conversions must keep the same format. There is no
        /// try block, so database errors reach the caller; otherwise the method always returns
        /// true.
        /// </summary>
        public bool AddOrUpdateImageDiscandCupDetails(ImageDetails image)
        {
            DiscandCupInformationEntity existingdiscandcup = context.DiscandCupInformations.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
            DiscandCupInformationEntity DiscandCupInformation = new DiscandCupInformationEntity();

            if (existingdiscandcup == null)
            {

                DiscandCupInformation.ImageID = image.ImageId;
                // When image.CdrInfo is null, the null-conditional passes null to the conversion
                // and MeasurementValues is stored as null. What is stored for the points then
                // depends on how Conversions handles null.
                DiscandCupInformation.DiscPoints = Conversions.PointtoStringConversion(image.CdrInfo?.DiscPoints);
                DiscandCupInformation.CupPoints = Conversions.PointtoStringConversion(image.CdrInfo?.CupPoints);
                DiscandCupInformation.MeasurementValues = image.CdrInfo?.DiscandCupMessurePoints;
                context.DiscandCupInformations.Add(DiscandCupInformation);
                context.SaveChanges();
                return true;
            }
            else
            {
                // This loads the row again with the same image filter and overwrites both point
                // strings and the measurement values with the current outline.
                DiscandCupInformationEntity Existingdiscandcup = context.DiscandCupInformations.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
                if (Existingdiscandcup != null)
                {
                    Existingdiscandcup.ImageID = image.ImageId;
                    Existingdiscandcup.DiscPoints = Conversions.PointtoStringConversion(image.CdrInfo?.DiscPoints);
                    Existingdiscandcup.CupPoints = Conversions.PointtoStringConversion(image.CdrInfo?.CupPoints);
                    Existingdiscandcup.MeasurementValues = image.CdrInfo?.DiscandCupMessurePoints;
                    context.SaveChanges();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the disc and cup data for an image. When no row exists it returns an empty
        /// DiscandCup rather than null, so the caller sees default fields. The row id becomes
        /// DiscandCupModelID, and the point strings are turned back into lists by
        /// StringtoListConvertion.
        /// </summary>
        public DiscandCup GetImageDiscandCupDetails(int imageID)
        {
            DiscandCup discandCup = new DiscandCup();
            DiscandCupInformationEntity DiscandCupInformation = context.DiscandCupInformations.Where(p => p.ImageID == imageID).FirstOrDefault();
            if (DiscandCupInformation != null)
            {
                discandCup.DiscandCupModelID = DiscandCupInformation.DiscandCupInformationEntityID;
                discandCup.DiscPoints = Conversions.StringtoListConvertion(DiscandCupInformation.DiscPoints);
                discandCup.CupPoints = Conversions.StringtoListConvertion(DiscandCupInformation.CupPoints);
                discandCup.DiscandCupMessurePoints = DiscandCupInformation.MeasurementValues;
            }
            return discandCup;
        }

        /// <summary>
        /// Saves the lesion regions of an image. The branch depends on whether any lesion row is
        /// stored under image.ImageId, but each saved entity takes its ImageID from the item's own
        /// lesion.ImageID. With no stored rows, every item is inserted. With stored rows, items are
        /// matched by lesionInforamtionID and updated or inserted; rows missing from a non-empty
        /// list are kept. There is no try block, so exceptions reach the caller.
        /// </summary>
        public bool AddOrUpdateLesionDetails(ImageDetails image)
        {
            LesionInformationEntity existingLesion = context.LesionInformations.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
            LesionInformationEntity Lesions = new LesionInformationEntity();


            if (existingLesion == null)
            {
                // A null image.LesionInfo throws here, and the exception is not caught in this
                // method.
                foreach (LesionInfo lesion in image.LesionInfo)
                {
                    Lesions = new LesionInformationEntity();
                    Lesions.ImageID = lesion.ImageID;
                    // Each shape field is stored as a string by its own Conversions method.
                    // GetLesionInformation reads them back with StringToPointConversion,
                    // StringToRectangleConversion and StringToArrayPointConversion, so each pair
                    // of conversions must agree on the format.
                    Lesions.MousePosition = Conversions.SinglePointtoStringConversion(lesion.mousePosition);
                    Lesions.Boundary = Conversions.RectangleToStringConversion(lesion.boundary);
                    Lesions.ListofPoints = Conversions.PointArraytoStringConversion(lesion.listofPoints);
                    context.LesionInformations.Add(Lesions);
                    // Saving after every item means a failure part way through keeps the lesions
                    // already inserted.
                    context.SaveChanges();
                }
                return true;
            }
            else
            {
                // An empty list deletes every stored lesion row for the image. DeleteAllLesions
                // logs and absorbs its own errors, so this path returns true even if the deletion
                // failed.
                if (image.LesionInfo.Count == 0)
                {
                    DeleteAllLesions(image);
                    return true;
                }
                foreach (LesionInfo lesion in image.LesionInfo)
                {
                    // An item whose id matches no row, such as a lesion drawn but not yet saved,
                    // falls into the insert branch below.
                    LesionInformationEntity existingLesionEntity = context.LesionInformations.Where(v => v.LesionInformationEntityID == lesion.lesionInforamtionID).FirstOrDefault();
                    if (existingLesionEntity != null)
                    {
                        existingLesionEntity.ImageID = lesion.ImageID;
                        existingLesionEntity.MousePosition = Conversions.SinglePointtoStringConversion(lesion.mousePosition);
                        existingLesionEntity.Boundary = Conversions.RectangleToStringConversion(lesion.boundary);
                        existingLesionEntity.ListofPoints = Conversions.PointArraytoStringConversion(lesion.listofPoints);
                    }
                    else
                    {
                        Lesions = new LesionInformationEntity();
                        Lesions.ImageID = lesion.ImageID;
                        Lesions.MousePosition = Conversions.SinglePointtoStringConversion(lesion.mousePosition);
                        Lesions.Boundary = Conversions.RectangleToStringConversion(lesion.boundary);
                        Lesions.ListofPoints = Conversions.PointArraytoStringConversion(lesion.listofPoints);
                        context.LesionInformations.Add(Lesions);
                    }

                    // Each item is saved on its own, whether it was updated or inserted.
                    context.SaveChanges();
                }
                return true;
            }

        }

        /// <summary>
        /// Returns the lesions stored for an image as LesionInfo objects, parsing the stored
        /// strings back into a rectangle, a point and a point array. ImageID is taken from the
        /// parameter. When nothing is stored, the result is an empty list.
        /// </summary>
        public List<LesionInfo> GetLesionInformation(int imageID)
        {
            List<LesionInfo> lesionInforamtions = new List<LesionInfo>();
            List<LesionInformationEntity> lesions = context.LesionInformations.Where(p => p.ImageID == imageID).ToList();
            if (lesions != null && lesions.Count > 0)
            {
                foreach (LesionInformationEntity item in lesions)
                {
                    lesionInforamtions.Add(new LesionInfo
                    {
                        ImageID = imageID,
                        lesionInforamtionID = item.LesionInformationEntityID,
                        boundary = Conversions.StringToRectangleConversion(item.Boundary),
                        mousePosition = Conversions.StringToPointConversion(item.MousePosition),
                        listofPoints = Conversions.StringToArrayPointConversion(item.ListofPoints)

                    });
                }
            }
            return lesionInforamtions;
        }

        /// <summary>
        /// Deletes one lesion row by lesion.lesionInforamtionID. The method returns true in every
        /// case: a null lesion, a missing row and a caught exception all give true, and the
        /// exception is only logged. Callers cannot use the result to tell whether a row was
        /// removed.
        /// </summary>
        public bool DeleteLesion(LesionInfo lesion)
        {
            try
            {
                if (lesion != null)
                {
                    LesionInformationEntity Lesion = context.LesionInformations.Where(v => v.LesionInformationEntityID == lesion.lesionInforamtionID).FirstOrDefault();
                    if (Lesion != null)
                    {
                        context.LesionInformations.Attach(Lesion);
                        context.LesionInformations.Remove(Lesion);
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while deleting lesion", ex);
            }

            return true;
        }

        /// <summary>
        /// Deletes every lesion row stored for image.ImageId, saving after each removal. If an
        /// exception occurs midway, the deletions already saved stay committed; the error is logged
        /// and true is still returned.
        /// </summary>
        public bool DeleteAllLesions(ImageDetails image)
        {
            try
            {
                List<LesionInformationEntity> Lesions = context.LesionInformations.Where(v => v.ImageID == image.ImageId).ToList();
                if (Lesions != null)
                {
                    foreach (LesionInformationEntity Lesion in Lesions)
                    {
                        context.LesionInformations.Attach(Lesion);
                        context.LesionInformations.Remove(Lesion);
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while deleting lesions", ex);
            }

            return true;
        }

        /// <summary>
        /// Stores the pupil region of an image (height, width, position and opacity percentage) in
        /// its PupilInformation row, inserting or updating as needed. Unlike most methods here, it
        /// writes an exception to the console and then rethrows it. A null PupilROI or a database
        /// error therefore reaches the caller. Every path that does not throw returns true.
        /// </summary>
        public bool AddOrUpdateImageROIDetails(ImageDetails image)
        {
            try
            {
                PupilInformationEntity existingPupilInformation = context.PupilInformation.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
                PupilInformationEntity PupilInformation = new PupilInformationEntity();
                if (existingPupilInformation == null)
                {
                    PupilInformation.ImageID = image.ImageId;
                    PupilInformation.Height = image.PupilROI.Height;
                    PupilInformation.Width = image.PupilROI.Width;
                    // The position is stored as the text "X,Y". For example, X = 120 and Y = 85
                    // give "120,85". GetImageROIDetails parses this string back with
                    // Conversions.ConvertStringToPoint.
                    PupilInformation.PointXY = image.PupilROI.PointXY.X.ToString() + "," + image.PupilROI.PointXY.Y.ToString();
                    PupilInformation.OpacityPercentage = image.PupilROI.OpacityPercentage;
                    context.PupilInformation.Add(PupilInformation);
                    context.SaveChanges();
                    return true;
                }
                else
                {
                    // This repeats the lookup with the same filter and overwrites size, position
                    // and opacity on the found row.
                    PupilInformationEntity Existingpupilinformations = context.PupilInformation.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
                    if (Existingpupilinformations != null)
                    {
                        Existingpupilinformations.ImageID = image.ImageId;
                        Existingpupilinformations.Height = image.PupilROI.Height;
                        Existingpupilinformations.Width = image.PupilROI.Width;
                        Existingpupilinformations.PointXY = image.PupilROI.PointXY.X.ToString() + "," + image.PupilROI.PointXY.Y.ToString();
                        Existingpupilinformations.OpacityPercentage = image.PupilROI.OpacityPercentage;
                        context.SaveChanges();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Removes the pupil row for the image if one exists. True is returned even when there was
        /// nothing to delete or when an exception was caught and logged.
        /// </summary>
        public bool DeleteImageROIDetails(ImageDetails image)
        {
            try
            {
                PupilInformationEntity PupilInformation = context.PupilInformation.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
                if (PupilInformation != null)
                {
                    context.PupilInformation.Attach(PupilInformation);
                    context.PupilInformation.Remove(PupilInformation);
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while deleting  image ROI", ex);
            }
            return true;
        }
        /// <summary>
        /// Returns the pupil region for an image. When no row exists it returns a new
        /// PupilInformation with default values, never null. GetImageDetails depends on this to
        /// fill PupilROI for every image.
        /// </summary>
        public PupilInformation GetImageROIDetails(int imageID)
        {
            PupilInformation pupilInformation = new PupilInformation();
            PupilInformationEntity PupilInformationEntity = context.PupilInformation.Where(p => p.ImageID == imageID).FirstOrDefault();
            if (PupilInformationEntity != null)
            {
                pupilInformation.Height = PupilInformationEntity.Height;
                pupilInformation.Width = PupilInformationEntity.Width;
                // The stored "X,Y" string written by AddOrUpdateImageROIDetails is parsed back
                // into a point here.
                pupilInformation.PointXY = Conversions.ConvertStringToPoint(PupilInformationEntity.PointXY);
                pupilInformation.PupilInformationID = PupilInformationEntity.PupilInformationID;
                pupilInformation.OpacityPercentage = PupilInformationEntity.OpacityPercentage;
            }
            return pupilInformation;
        }

        /// <summary>
        /// Returns the glasses prescription recorded for a visit, deserialized by
        /// Conversions.Objectify from the stored GlassPrescription string. Only history rows with
        /// WearingGlasses true are considered. Single throws when no such row exists or when there
        /// is more than one; both cases are logged and return null, as does a deserialization
        /// failure.
        /// </summary>
        public GlassPrescription GetEyePower(int visitID)
        {
            try
            {
                return Conversions.Objectify<GlassPrescription>(context.MedicalHistory.Where(m => m.VisitID == visitID && m.WearingGlasses == true).Select(m => m.GlassPrescription).Single());
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting glass power", ex);
                return null;
            }
        }



        /// <summary>
        /// Removes the analysis row of the given type for an image and then clears the image's
        /// edited and report flags. For LipidLayer it also clears ImagePath. False is returned when
        /// no such analysis exists or an exception is caught and logged. The removal is saved
        /// before the image row is changed. If no Images row matches, the assignment below throws
        /// and the method returns false, but the analysis stays deleted.
        /// </summary>
        public bool DeleteImageAnalysis(int imageID, ImageAnalysisType type)
        {
            try
            {
                Dorvetec.Trinethra.Persistance.Entities.ImageAnalysis Analysis = context.ImageAnalysis.FirstOrDefault(x => x.ImageID == imageID && x.AnalysisType == (int)type);
                if (Analysis == null) { return false; }
                context.ImageAnalysis.Remove(Analysis);
                context.SaveChanges();
                Dorvetec.Trinethra.Persistance.Entities.Image image = context.Images.Where(i => i.ImageID == imageID).FirstOrDefault();
                image.IsEdited = false;
                image.IsAddinReport = false;    //  remove image from report
                if (type == ImageAnalysisType.LipidLayer)
                {
                    // This reverses UpdateLliResults, which sets ImagePath from image.FilePath
                    // when it saves a lipid layer result.
                    image.ImagePath = null;
                }
                // The second save commits the flag changes, and the ImagePath change for
                // LipidLayer, as a separate step from the removal.
                context.SaveChanges();  // remove the marking for this image
                return true;
            }
            catch (Exception ex)
            {
                Dorvetec.Trinethra.Loging.Logger.LogError("Error while deleting analysis data", ex);
                return false;
            }
        }
        //to Update MGD RESULTS //
        public bool UpdateMgdResult(ImageDetails image)
        {
            // Inserts or updates the image's analysis row found by type code 6. It stores
            // image.MieboScoreInfo serialized by Conversions.Jsonify and sets AnalysisType from
            // ImageAnalysisType.MieboScore, then marks the image as edited. The lookup uses the
            // literal code while the writes use the enum. Both must refer to the same stored
            // value, or the update branch and GetMgaData will not find the row that was written.
            // Exceptions, including a missing Images row, are logged and return false.
            try
            {
                Dorvetec.Trinethra.Persistance.Entities.ImageAnalysis Analyssis = context.ImageAnalysis.Where(v => v.ImageID == image.ImageId && v.AnalysisType == 6).FirstOrDefault();
                Dorvetec.Trinethra.Persistance.Entities.ImageAnalysis MgdResult = new Dorvetec.Trinethra.Persistance.Entities.ImageAnalysis();

                if (Analyssis == null)
                {
                    MgdResult.ImageID = image.ImageId;
                    MgdResult.Result = Conversions.Jsonify(image.MieboScoreInfo);
                    MgdResult.AnalysisType = (int)ImageAnalysisType.MieboScore;
                    context.ImageAnalysis.Add(MgdResult);
                    context.SaveChanges();
                }
                else if (Analyssis != null)
                {
                    Analyssis.ImageID = image.ImageId;
                    Analyssis.Result = Conversions.Jsonify(image.MieboScoreInfo);
                    Analyssis.AnalysisType = (int)ImageAnalysisType.MieboScore;
                    context.SaveChanges();
                }
                // If no Images row matches, image1 is null and the next line throws. The analysis
                // result has already been saved by that point.
                Dorvetec.Trinethra.Persistance.Entities.Image image1 = context.Images.Where(i => i.ImageID == image.ImageId).FirstOrDefault();

                image1.IsEdited = true;
                context.SaveChanges();

                return true;
            }
            catch (Exception ex)
            {
                Dorvetec.Trinethra.Loging.Logger.LogError("Error while updating MGD data", ex);
                return false;
            }
        }

        //to Get MGD RESULTS //
        public MieboScore GetMgaData(int imageID)
        {
            // Reads the first type 6 result string for the image and deserializes it with
            // Conversions.Objectify. When no row exists, FirstOrDefault passes null, and the
            // result is whatever Objectify returns for null. Exceptions are logged and return
            // null.
            try
            {
                return Conversions.Objectify<MieboScore>(context.ImageAnalysis.Where(m => m.ImageID == imageID && m.AnalysisType == 6).Select(m => m.Result).FirstOrDefault());
            }
            catch (Exception ex)
            {
                Dorvetec.Trinethra.Loging.Logger.LogError("Error while getting MGA data", ex);
                return null;
            }
        }



        // to update LLi RESULTS //
        public bool UpdateLliResults(ImageDetails image)
        {
            // Inserts or updates the image's type 4 analysis row with image.LipidLayerInfo
            // serialized to JSON, setting AnalysisType from ImageAnalysisType.LipidLayer. It then
            // sets the image's ImagePath to image.FilePath and marks the image as edited.
            // DeleteImageAnalysis clears that path again for the same analysis type. Exceptions
            // are logged and return false.
            try
            {
                Dorvetec.Trinethra.Persistance.Entities.ImageAnalysis Analyssis = context.ImageAnalysis.Where(v => v.ImageID == image.ImageId && v.AnalysisType == 4).FirstOrDefault();
                Dorvetec.Trinethra.Persistance.Entities.ImageAnalysis LliResult = new Dorvetec.Trinethra.Persistance.Entities.ImageAnalysis();

                if (Analyssis == null)
                {
                    LliResult.ImageID = image.ImageId;
                    LliResult.Result = Conversions.Jsonify(image.LipidLayerInfo);
                    LliResult.AnalysisType = (int)ImageAnalysisType.LipidLayer;
                    context.ImageAnalysis.Add(LliResult);
                    context.SaveChanges();
                }
                else if (Analyssis != null)
                {
                    Analyssis.ImageID = image.ImageId;
                    Analyssis.Result = Conversions.Jsonify(image.LipidLayerInfo);
                    Analyssis.AnalysisType = (int)ImageAnalysisType.LipidLayer;
                    context.SaveChanges();
                }
                Dorvetec.Trinethra.Persistance.Entities.Image image1 = context.Images.Where(i => i.ImageID == image.ImageId).FirstOrDefault();
                // Replacing ImagePath also changes which file GetImageDetails uses for the
                // thumbnail of this image.
                image1.ImagePath = image.FilePath;
                image1.IsEdited = true;
                context.SaveChanges();

                return true;
            }
            catch (Exception ex)
            {
                Dorvetec.Trinethra.Loging.Logger.LogError("Error while Updating LLI data", ex);
                return false;
            }
        }
        //to Get LLi RESULTS //
        public LipidLayerInterferometry GetLliData(int imageID)
        {
            // Deserializes the image's type 4 result with Conversions.Objectify. A missing row
            // passes null to the conversion, and any exception is logged and returns null.
            try
            {
                return Conversions.Objectify<LipidLayerInterferometry>(context.ImageAnalysis.Where(m => m.ImageID == imageID && m.AnalysisType == 4).Select(m => m.Result).FirstOrDefault());
            }
            catch (Exception ex)
            {
                Dorvetec.Trinethra.Loging.Logger.LogError("Error while getting LLI data", ex);
                return null;
            }
        }
        /// <summary>
        /// Inserts or updates the image's type 5 analysis row with image.TearInfo serialized to
        /// JSON, setting AnalysisType from ImageAnalysisType.TearMiniscus. It then marks the image
        /// as edited. As in the other analysis updates, the result is saved before the Images row
        /// is loaded, so a missing image still leaves the result stored. The exception is logged
        /// and the method returns false.
        /// </summary>
        public bool UpdateTearMiniscus(ImageDetails image)
        {
            try
            {
                Dorvetec.Trinethra.Persistance.Entities.ImageAnalysis Analyssis = context.ImageAnalysis.Where(v => v.ImageID == image.ImageId && v.AnalysisType == 5).FirstOrDefault();
                Dorvetec.Trinethra.Persistance.Entities.ImageAnalysis TMAresult = new Dorvetec.Trinethra.Persistance.Entities.ImageAnalysis();
                if (Analyssis == null)
                {
                    TMAresult.ImageID = image.ImageId;
                    TMAresult.Result = Conversions.Jsonify(image.TearInfo);
                    TMAresult.AnalysisType = (int)ImageAnalysisType.TearMiniscus;
                    context.ImageAnalysis.Add(TMAresult);
                    context.SaveChanges();
                }
                else if (Analyssis != null)
                {
                    Analyssis.ImageID = image.ImageId;
                    Analyssis.Result = Conversions.Jsonify(image.TearInfo);
                    Analyssis.AnalysisType = (int)ImageAnalysisType.TearMiniscus;
                    context.SaveChanges();
                }

                Dorvetec.Trinethra.Persistance.Entities.Image image1 = context.Images.Where(i => i.ImageID == image.ImageId).FirstOrDefault();

                image1.IsEdited = true;
                context.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                Dorvetec.Trinethra.Loging.Logger.LogError("Error while updating TMA data", ex);
                return false;
            }

        }
        /// <summary>
        /// Reads the type 5 result for the image and deserializes it with Conversions.Objectify.
        /// Exceptions are logged and return null.
        /// </summary>
        public TearMiniscus GetTmeDetails(int imageID)
        {
            try
            {
                return Conversions.Objectify<TearMiniscus>(context.ImageAnalysis.Where(m => m.ImageID == imageID && m.AnalysisType == 5).Select(m => m.Result).FirstOrDefault());
            }
            catch (Exception ex)
            {
                Dorvetec.Trinethra.Loging.Logger.LogError("Error while getting TMA data", ex);
                return null;
            }
        }
        /// <summary>
        /// Inserts or updates the image's type 1 analysis row with image.GlaucomaInfo serialized to
        /// JSON, setting AnalysisType from ImageAnalysisType.Glaucoma. Unlike the MGD, LLI and tear
        /// meniscus updates, it does not load the Images row or change IsEdited. Both branches
        /// return true after saving, and an exception is logged and returns false.
        /// </summary>
        public bool UpdateGatResult(ImageDetails image)
        {
            try
            {
                Persistance.Entities.ImageAnalysis Analysis = context.ImageAnalysis.Where(v => v.ImageID == image.ImageId && v.AnalysisType == 1).FirstOrDefault();
                Persistance.Entities.ImageAnalysis GatResult = new Persistance.Entities.ImageAnalysis();

                if (Analysis == null)
                {
                    GatResult.ImageID = image.ImageId;
                    GatResult.Result = Conversions.Jsonify(image.GlaucomaInfo);
                    GatResult.AnalysisType = (int)ImageAnalysisType.Glaucoma;
                    context.ImageAnalysis.Add(GatResult);
                    context.SaveChanges();
                    return true;
                }
                else if (Analysis != null)
                {
                    Analysis.ImageID = image.ImageId;
                    Analysis.Result = Conversions.Jsonify(image.GlaucomaInfo);
                    Analysis.AnalysisType = (int)ImageAnalysisType.Glaucoma;
                    context.SaveChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating GAT data", ex);
                return false;
            }
        }

        /// <summary>
        /// Deserializes the image's type 1 result with Conversions.Objectify. A missing row passes
        /// null to the conversion, and exceptions are logged and return null.
        /// </summary>
        public GlaucomaAnalyser GetGatData(int imageID)
        {
            try
            {
                return Conversions.Objectify<GlaucomaAnalyser>(context.ImageAnalysis.Where(m => m.ImageID == imageID && m.AnalysisType == 1).Select(m => m.Result).FirstOrDefault());
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while getting GAT data", ex);
                return null;
            }
        }


        /// <summary>
        /// Returns the stored age of a patient. When no PersonalDetails row matches, FirstOrDefault
        /// yields the default of Age's type. On an exception the method returns 0, not null, so 0
        /// can also mean that the read failed.
        /// </summary>
        public int? GetAge(int PatientID)
        {

            try
            {
                return context.PersonalDetails.Where(d => d.PatientID == PatientID).Select(d => d.Age).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error getting Age", ex);
                return 0;
            }
        }
        /// <summary>
        /// Builds an ImageDetails for every image of a visit, with the highest ImageID first.
        /// Soft-deleted rows are included; IsDeleted is copied, not filtered on. For each image it
        /// calls GetImageDiscandCupDetails, GetLesionInformation and GetImageROIDetails, and loads
        /// a thumbnail through ImageUtil.GetThumbnail, using VideoPath when ImagePath is null.
        /// Annotation lists and analysis results are not filled here. Returns null on any
        /// exception, so callers must handle both null and an empty list.
        /// </summary>
        public List<ImageDetails> GetImageDetails(int visitID)
        {
            try
            {
                List<ImageDetails> images = new List<ImageDetails>();
                List<Dorvetec.Trinethra.Persistance.Entities.Image> imageEntities = context.Images.Where(i => i.VisitID == visitID).OrderByDescending(i => i.ImageID).ToList();
                if (imageEntities != null && imageEntities.Count > 0)
                {
                    foreach (Dorvetec.Trinethra.Persistance.Entities.Image item in imageEntities)
                    {
                        // ImageType is set from the stored ImageType as a string, and
                        // OperatingMode from the same stored value. Update writes OperatingMode
                        // back into ImageType, so the two views stay tied to one column.
                        ImageDetails image = new ImageDetails
                        {
                            ImageId = item.ImageID,
                            VisitId = item.VisitID,
                            FilePath = item.ImagePath,
                            IsDeleted = item.IsDeleted,
                            IsVideo = item.IsVideo,
                            IsEdited = item.IsEdited,
                            AddInReport = item.IsAddinReport,
                            VideoPath = item.VideoPath,
                            Laterality = item.Laterality,
                            ImageType = item.ImageType.ToString(),
                            Brightness = item.Brightness,
                            Contrast = item.Contrast,
                            Sharpness = item.Sharpness,
                            OperatingMode = item.ImageType,
                            ImageCaptureMode = item.ImageCaptureMode,
                            Imagefocus = item.FocusRegion,
                            Thumbnail = item.ImagePath == null ? ImageUtil.GetThumbnail(item.VideoPath) : ImageUtil.GetThumbnail(item.ImagePath),
                            LocationDetails = item.LocationDetails,
                            CdrInfo = GetImageDiscandCupDetails(item.ImageID),
                            LesionInfo = GetLesionInformation(item.ImageID),
                            PupilROI = GetImageROIDetails(item.ImageID),
                            ImgResolution = item.ImageResolution,
                            MaskXPos = item.MaskXPos,
                            MaskYPos = item.MaskYPos,
                            ImgEnhanceLevel = item.EnhanceLevel,
                            IsIR = item.IsIR,
                            DateCreated = item.DateCreated,
                            DeviceID = item.DeviceID,
                            ImageEditType = item.ImageEditType,
                            OriginalImageID = item.OriginalImageID,
                        };
                        // Any failure while mapping one image, such as in a thumbnail or
                        // conversion call, abandons the whole list and returns null.
                        images.Add(image);
                    }
                }
                return images;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading image details from db", ex);
                return null;
            }
        }



        /// <summary>
        /// Produces the same image list as GetImageDetails, including soft-deleted rows, in the
        /// same order. The difference is that it sets ThumbnailFilePath through
        /// ImageUtil.GetThumbnailPath instead of filling Thumbnail, again falling back to VideoPath
        /// when ImagePath is null. Per-image disc and cup, lesion and pupil data are still read
        /// with one call each. Returns null on any exception.
        /// </summary>
        public List<ImageDetails> GetAllImageDetails(int visitID)
        {
            try
            {
                List<ImageDetails> images = new List<ImageDetails>();
                List<Dorvetec.Trinethra.Persistance.Entities.Image> imageEntities = context.Images.Where(i => i.VisitID == visitID).OrderByDescending(i => i.ImageID).ToList();
                if (imageEntities != null && imageEntities.Count > 0)
                {
                    foreach (Dorvetec.Trinethra.Persistance.Entities.Image item in imageEntities)
                    {
                        ImageDetails image = new ImageDetails
                        {
                            ImageId = item.ImageID,
                            VisitId = item.VisitID,
                            FilePath = item.ImagePath,
                            IsDeleted = item.IsDeleted,
                            IsVideo = item.IsVideo,
                            IsEdited = item.IsEdited,
                            AddInReport = item.IsAddinReport,
                            VideoPath = item.VideoPath,
                            Laterality = item.Laterality,
                            ImageType = item.ImageType.ToString(),
                            Brightness = item.Brightness,
                            Contrast = item.Contrast,
                            Sharpness = item.Sharpness,
                            OperatingMode = item.ImageType,
                            ImageCaptureMode = item.ImageCaptureMode,
                            Imagefocus = item.FocusRegion,
                            ThumbnailFilePath = item.ImagePath == null ? ImageUtil.GetThumbnailPath(item.VideoPath) : ImageUtil.GetThumbnailPath(item.ImagePath),
                            LocationDetails = item.LocationDetails,
                            CdrInfo = GetImageDiscandCupDetails(item.ImageID),
                            LesionInfo = GetLesionInformation(item.ImageID),
                            PupilROI = GetImageROIDetails(item.ImageID),
                            ImgResolution = item.ImageResolution,
                            MaskXPos = item.MaskXPos,
                            MaskYPos = item.MaskYPos,
                            ImgEnhanceLevel = item.EnhanceLevel,
                            IsIR = item.IsIR,
                            DateCreated = item.DateCreated,

                            DeviceID = item.DeviceID,
                            ImageEditType = item.ImageEditType,
                            OriginalImageID = item.OriginalImageID,
                        };
                        images.Add(image);
                    }
                }
                return images;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while reading get all image details from db", ex);
                return null;
            }
        }


        /// <summary>
        /// A soft delete: IsDeleted is set and the row stays, so GetImageDetails still returns it
        /// with IsDeleted true. A missing image does nothing, and errors are only logged because
        /// there is no result to return.
        /// </summary>
        public void Remove(ImageDetails image)
        {
            try
            {
                Dorvetec.Trinethra.Persistance.Entities.Image img = context.Images.Where(i => i.ImageID == image.ImageId).FirstOrDefault();
                if (img != null)
                {
                    img.IsDeleted = true;
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while deleting image", ex);
            }
        }
        /// <summary>
        /// Inserts or updates the Images row for image.ImageId and returns true, or false on a
        /// logged exception. SingleOrDefault throws if more than one row has that id, which also
        /// ends in false.
        /// </summary>
        public bool Update(ImageDetails image)
        {
            try
            {
                Dorvetec.Trinethra.Persistance.Entities.Image imageEntity = context.Images.Where(i => i.ImageID == image.ImageId).SingleOrDefault();
                if (imageEntity == null)
                {
                    Dorvetec.Trinethra.Persistance.Entities.Image image1 = new Dorvetec.Trinethra.Persistance.Entities.Image();

                    // The new row takes its ImageID from the caller instead of relying on the
                    // store, and is stamped with the current local time for both DateCreated and
                    // DateUpdated.
                    image1.ImageID = image.ImageId;
                    image1.ImagePath = image.FilePath;
                    image1.VideoPath = image.VideoURL;
                    image1.IsVideo = image.IsVideo;
                    image1.VisitID = image.VisitId;
                    image1.DateCreated = DateTime.Now;
                    image1.DateUpdated = DateTime.Now;
                    image1.DeviceID = image.DeviceID;
                    image1.Laterality = image.Laterality;
                    image1.LocationDetails = image.LocationDetails;
                    image1.IsImported = false;
                    image1.ImageType = image.OperatingMode;
                    image1.ImageCaptureMode = image.ImageCaptureMode;
                    // IsEdited is false only when every listed value is zero or empty. These
                    // comparisons are lifted: when a list, CdrInfo or PupilROI is null, the
                    // comparison with 0 is false, and IsEdited becomes true. For example, all
                    // values 0, all lists empty and PupilROI Height and Width 0 give false. The
                    // same values with CdrInfo null give true. The same test appears in the update
                    // branch and in UpdateImageEditState.
                    if (image.Brightness == 0 && image.Contrast == 0 && image.Sharpness == 0 && image.ImgEnhanceLevel == 0
                    && image.ArrowAnnotation?.Count <= 0 && image.TextAnnotation?.Count <= 0 && image.EllipseAnnotation?.Count <= 0
                    && image.CdrInfo?.CupPoints?.Count <= 0 && image.CdrInfo?.DiscPoints?.Count <= 0 && image.LesionInfo?.Count <= 0
                    && image.PupilROI?.Height <= 0 && image.PupilROI?.Width <= 0)
                        image1.IsEdited = false;
                    else
                        image1.IsEdited = true;

                    // The thumbnail is stored as bytes through ImageUtil.BitmapImageToByteArray,
                    // and only when the caller supplied one.
                    if (image.Thumbnail != null)
                    {
                        image1.ThumbNail = ImageUtil.BitmapImageToByteArray(image.Thumbnail);
                    }

                    // A new row always starts with zero enhancement values, even though the
                    // caller's values took part in the IsEdited decision above.
                    image1.Brightness = 0;
                    image1.Contrast = 0;
                    image1.Sharpness = 0;
                    image1.EnhanceLevel = 0;

                    //To remove edited image report value while new image updated
                    image1.IsAddinReport = false;
                    context.Images.Add(image1);
                    context.SaveChanges();
                }
                else if (imageEntity != null)
                {
                    // The update branch changes only laterality, location, IsEdited, the
                    // enhancement values, the report flag and IsVideoExtracted. Paths, capture
                    // mode and dates stay as stored.
                    imageEntity.Laterality = image?.Laterality;
                    imageEntity.LocationDetails = image.LocationDetails;

                    if (image.Brightness == 0 && image.Contrast == 0 && image.Sharpness == 0 && image.ImgEnhanceLevel == 0
                   && image.ArrowAnnotation?.Count <= 0 && image.TextAnnotation?.Count <= 0 && image.EllipseAnnotation?.Count <= 0
                   && image.CdrInfo?.CupPoints?.Count <= 0 && image.CdrInfo?.DiscPoints?.Count <= 0 && image.LesionInfo?.Count <= 0
                   && image.PupilROI?.Height <= 0 && image.PupilROI?.Width <= 0)
                        imageEntity.IsEdited = false;
                    else
                        imageEntity.IsEdited = true;

                    imageEntity.Brightness = image.Brightness;
                    imageEntity.Contrast = image.Contrast;
                    // The report flag is copied from the caller here. This differs from the insert
                    // branch, which always leaves a new image out of the report.
                    imageEntity.IsAddinReport = image.AddInReport;
                    imageEntity.Sharpness = image.Sharpness;
                    imageEntity.EnhanceLevel = image.ImgEnhanceLevel;
                    imageEntity.IsVideoExtracted = image.IsVideoExtracted;
                    context.SaveChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating image details", ex);
                return false;
            }
        }
        /// <summary>
        /// Sets the report flag of an image from image.AddInReport. There is no try block, so a
        /// missing Images row makes imageEntity null and the assignment throws to the caller.
        /// </summary>
        public void MarkImageForReport(ImageDetails image)
        {
            Dorvetec.Trinethra.Persistance.Entities.Image imageEntity = context.Images.Where(v => v.ImageID == image.ImageId).FirstOrDefault();

            imageEntity.IsAddinReport = image.AddInReport;
            context.SaveChanges();
        }
        /// <summary>
        /// Counts the images of a visit that are marked for the report and not soft-deleted. With
        /// checkForMontage it counts only montage captures, and videos are not excluded in that
        /// branch. Otherwise it counts non-montage captures that are not videos.
        /// </summary>
        public int GetMarkedImages(int visitID, bool checkForMontage)
        {
            int count;
            if (checkForMontage)
                count = context.Images.Where(i => i.VisitID == visitID && i.IsAddinReport == true && i.ImageCaptureMode == CaptureModes.MONTAGE && i.IsDeleted == false).Count();
            else
                count = context.Images.Where(i => i.VisitID == visitID && i.IsAddinReport == true && i.ImageCaptureMode != CaptureModes.MONTAGE && i.IsVideo == false && i.IsDeleted == false).Count();
            return count;
        }

        //Return the count of the dry eye marked images
        public int GetMarkedDryEye(int visitID)
        {
            // Uses the same filter as the non-montage branch of GetMarkedImages, but without the
            // IsVideo condition, so marked videos are included in this count.
            return context.Images.Where(i => i.VisitID == visitID && i.IsAddinReport == true && i.ImageCaptureMode != CaptureModes.MONTAGE && i.IsDeleted == false).Count();
        }

        public VisitNotes GetVisitDetails(int visitID, int patientID)
        {
            // A separate context is created and disposed here. The visit is therefore read from
            // the database and does not include unsaved changes pending in the shared context.
            using (Trinethra.Persistance.TrinethraDbContext context = new Trinethra.Persistance.TrinethraDbContext())
            {
                // The visit must match both ids, or null is returned. OD findings map to
                // RightFindings and OS findings to LeftFindings; UpdateVisit writes them back the
                // same way.
                return context.PatientVisits.Where(v => v.VisitID == visitID && v.PatientID == patientID).Select(v =>
                                            new VisitNotes()
                                            {
                                                VisitID = v.VisitID,
                                                RightFindings = v.ODFindings,
                                                LeftFindings = v.OSFindings,
                                                VisitDate = v.VisitDate,
                                                Recommendations = v.Recommondation
                                            }).FirstOrDefault();
            }
        }
        /// <summary>
        /// Writes the recommendations and the two sets of findings back to the visit row,
        /// LeftFindings into OSFindings and RightFindings into ODFindings, matching
        /// GetVisitDetails. There is no try block: a missing visit makes patientVisit null, and the
        /// next line throws to the caller.
        /// </summary>
        public void UpdateVisit(VisitNotes visit)
        {
            Dorvetec.Trinethra.Persistance.Entities.PatientVisit patientVisit = context.PatientVisits.Where(v => v.VisitID == visit.VisitID).FirstOrDefault();
            patientVisit.Recommondation = visit.Recommendations;
            patientVisit.OSFindings = visit.LeftFindings;
            patientVisit.ODFindings = visit.RightFindings;
            context.SaveChanges();
        }

        /// <summary>
        /// When value is false, deletes the stored data for the named tool. "review" removes the
        /// image's Annotations rows, "opacity" the pupil row, "glaucoma" the disc and cup row and
        /// "lession" all lesion rows; other strings delete nothing. The names are compared exactly,
        /// including case. It then recomputes IsEdited from the caller's ImageDetails. Returns
        /// false when the Images row is missing or an exception is caught and logged.
        /// </summary>
        public bool UpdateImageEditState(ImageDetails image, bool value, string tool)
        {
            try
            {
                if (value == false)
                {
                    if (tool == "review")
                    {
                        // Only context.Annotations is cleared here. The ArrowAnnotationDetails,
                        // EllipseAnnotationDetails and TextAnnotationDetails sets used by the
                        // other annotation methods are not touched by this branch.
                        List<AnnotationEntity> annotationslist = context.Annotations.Where(v => v.ImageID == image.ImageId).ToList();
                        if (annotationslist != null && annotationslist.Count > 0)
                        {
                            foreach (AnnotationEntity annotationEntity in annotationslist)
                            {
                                context.Annotations.Attach(annotationEntity);
                                context.Annotations.Remove(annotationEntity);
                                // Saving after each removal means an exception midway keeps the
                                // annotations already deleted, while the method returns false.
                                context.SaveChanges();
                            }
                        }
                    }
                    if (tool == "opacity")
                    {
                        PupilInformationEntity PupilInformation = context.PupilInformation.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
                        if (PupilInformation != null)
                        {
                            context.PupilInformation.Attach(PupilInformation);
                            context.PupilInformation.Remove(PupilInformation);
                            context.SaveChanges();
                        }
                    }
                    if (tool == "glaucoma")
                    {
                        DiscandCupInformationEntity discandCupInformationEntity = context.DiscandCupInformations.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
                        if (discandCupInformationEntity != null)
                        {
                            context.DiscandCupInformations.Attach(discandCupInformationEntity);
                            context.DiscandCupInformations.Remove(discandCupInformationEntity);
                            context.SaveChanges();
                        }
                    }

                    if (tool == "lession")
                    {
                        // All lesion rows for the image are removed one at a time, in the same way
                        // as DeleteAllLesions, but exceptions here end the whole method with
                        // false.
                        List<LesionInformationEntity> lessionList = context.LesionInformations.Where(v => v.ImageID == image.ImageId).ToList();
                        if (lessionList != null)
                        {
                            foreach (LesionInformationEntity lession in lessionList)
                            {
                                context.LesionInformations.Attach(lession);
                                context.LesionInformations.Remove(lession);
                                context.SaveChanges();
                            }
                        }
                    }
                }
                Dorvetec.Trinethra.Persistance.Entities.Image imageEntity = new Dorvetec.Trinethra.Persistance.Entities.Image();
                // The entity created on the previous line is replaced by this query's result,
                // which is null when no image row matches.
                imageEntity = context.Images.Where(v => v.ImageID == image.ImageId).FirstOrDefault();
                if (imageEntity != null)
                {
                    // The test uses the caller's ImageDetails, not what remains in the database.
                    // The caller must pass an object already cleared of the tool's data for
                    // IsEdited to become false. The null behaviour is the same as in Update: any
                    // null list or PupilROI makes IsEdited true.
                    if (image.Brightness == 0 && image.Contrast == 0 && image.Sharpness == 0 && image.ImgEnhanceLevel == 0
                    && image.ArrowAnnotation?.Count <= 0 && image.TextAnnotation?.Count <= 0 && image.EllipseAnnotation?.Count <= 0
                    && image.CdrInfo?.CupPoints?.Count <= 0 && image.CdrInfo?.DiscPoints?.Count <= 0 && image.LesionInfo?.Count <= 0
                    && image.PupilROI?.Height <= 0 && image.PupilROI?.Width <= 0)
                        imageEntity.IsEdited = false;
                    else
                        imageEntity.IsEdited = true;

                    // Resetting the image enhancement data
                    if (value == false && tool == "review" && imageEntity.ImageEditType == null)
                    {
                        // This applies only to a "review" reset on an image with no ImageEditType.
                        // It zeroes brightness, contrast, sharpness and enhance level and clears
                        // the report flag. It also sets IsEdited to false regardless of the test
                        // above.
                        imageEntity.Brightness = 0;
                        imageEntity.Contrast = 0;
                        imageEntity.Sharpness = 0;
                        imageEntity.EnhanceLevel = 0;
                        imageEntity.IsAddinReport = false;      //  Remove image from report when enhanced value reset
                        imageEntity.IsEdited = false;
                    }
                    // When value is false, an image with an ImageEditType is always left edited,
                    // even after its tool data was removed. When value is true, IsEdited comes
                    // from the test alone.
                    if (value == false && imageEntity.ImageEditType != null)
                        imageEntity.IsEdited = true;

                    context.SaveChanges();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while Updating image status", ex);
                return false;
            }
        }
        /// <summary>
        /// Sets the laterality string exactly as given, with no validation. False is returned when
        /// no image row matches, or when more than one does, because SingleOrDefault then throws
        /// and the exception is logged.
        /// </summary>
        public bool UpdateLaterality(ImageDetails image, string laterality)
        {
            try
            {
                Dorvetec.Trinethra.Persistance.Entities.Image imageEntity = context.Images.Where(i => i.ImageID == image.ImageId).SingleOrDefault();
                if (imageEntity != null)
                {
                    imageEntity.Laterality = laterality;
                    context.SaveChanges();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while updating image laterality", ex);
                return false;
            }
        }
        /// <summary>
        /// Adds one Spooler row for the image with the two given upload statuses stored as their
        /// integer values, and with EHR status fixed at NotApplicable. The whole
        /// SpoolerImageDetails object is serialized into Details with Newtonsoft's JsonConvert, and
        /// its DCMFilePath is also copied into its own column. Returns 0 on success and -1 on a
        /// logged failure; the new row's id is not returned.
        /// </summary>
        public int AddImagesToSpooler(ImageDetails image, SpoolerImageDetails spoolerImageDetails, UploadStatusType dorvetecCareStatus, UploadStatusType dicomStatus)
        {
            try
            {
                Dorvetec.Trinethra.Persistance.Entities.Spooler spooler = new Dorvetec.Trinethra.Persistance.Entities.Spooler();
                spooler.ImageID = image.ImageId;
                spooler.VisitID = image.VisitId;
                spooler.DorvetecCare_Status = (int)dorvetecCareStatus;
                spooler.DICOM_Status = (int)dicomStatus;
                spooler.EHR_Status = (int)UploadStatusType.NotApplicable;
                spooler.DCMFile_Path = spoolerImageDetails.DCMFilePath;
                spooler.Details = JsonConvert.SerializeObject(spoolerImageDetails);
                context.Spooler.Add(spooler);
                context.SaveChanges();

                return 0;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error updating image to spooler", ex);
                return -1;
            }
        }

        //Get Worklist details
        public WorklistDetailsModel GetWorklistDetails(int visitID)
        {
            // Copies the accession number, study id and study description from the visit's
            // worklist row. When there is no row, or an exception is caught and logged, a new
            // empty model is returned, so callers never receive null.
            try
            {
                Dorvetec.Trinethra.Persistance.Entities.WorklistDetailsEntity worklistDetail = context.WorklistDetails.Where(i => i.VisitID == visitID).FirstOrDefault();
                WorklistDetailsModel worklistDetailsModel = new WorklistDetailsModel();
                if (worklistDetail != null)
                {
                    worklistDetailsModel.AccessionNumber = worklistDetail.AccessionNumber;
                    worklistDetailsModel.StudyID = worklistDetail.StudyID;
                    worklistDetailsModel.StudyDescription = worklistDetail.StudyDescription;
                    return worklistDetailsModel;
                }
                else
                {
                    return new WorklistDetailsModel();
                }
            }
            catch (Exception ex)
            {
                Dorvetec.Trinethra.Loging.Logger.LogError("Error getting worklist details", ex);
                return new WorklistDetailsModel();
            }
        }

        /// <summary>
        /// Reads a device number through its own short-lived context. An empty string is returned
        /// when the device is unknown, its number is null, or an exception is caught and logged.
        /// </summary>
        public string GetDeviceNumber(int DeviceID)
        {
            try
            {
                using (TrinethraDbContext context = new TrinethraDbContext())
                {
                    // FirstOrDefault gives null both for a missing device and for a device whose
                    // number is null. Both cases lead to the empty string below.
                    string serialNumber = (context.Device.Where(d => d.DeviceID == DeviceID).Select(d => d.DeviceNumber).FirstOrDefault());
                    if (serialNumber != null)
                    {
                        return serialNumber.Replace("\0", "");//For Device Number with some garbage value end with \0 replace with empty
                    }
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Dorvetec.Trinethra.Loging.Logger.LogError("Error getting device id", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// No row is deleted: the patient is marked inactive by setting Active to false. True is
        /// returned also when no patient matches, and false only after a logged exception.
        /// </summary>
        public bool DeletePatientFromDB(int PatientID)
        {
            try
            {
                Dorvetec.Trinethra.Persistance.Entities.Patient patient = context.Patients.Where(s => s.PatientID == PatientID).FirstOrDefault();
                if (patient != null)
                {
                    patient.Active = false;
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while deleting patient from upload screen", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies image.ImageEditType to the stored row. UpdateImageEditState reads this field to
        /// decide whether a reset keeps the image marked as edited. A missing row causes a
        /// NullReferenceException, which is caught and logged, and nothing is saved.
        /// </summary>
        public void UpdateImageEditType(ImageDetails image)
        {
            try
            {
                context.Images.Where(v => v.ImageID == image.ImageId).FirstOrDefault().ImageEditType = image.ImageEditType;
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error updating image edit type", ex);
            }
        }

        /// <summary>
        /// Replaces the location text of an image. A missing row throws a NullReferenceException,
        /// which is caught and logged, and nothing is saved.
        /// </summary>
        public void SetLocationDetails(int imageId, string Location)
        {
            try
            {
                context.Images.Where(v => v.ImageID == imageId).FirstOrDefault().LocationDetails = Location;
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Logger.LogError("Error SetLocationDetails", ex);
            }
        }

        public string GetLocationDetails(int imageId)
        {
            // There is no try block. A missing image makes FirstOrDefault return null, and reading
            // LocationDetails then throws to the caller.
            return context.Images.Where(v => v.ImageID == imageId).FirstOrDefault().LocationDetails;
        }
    }
}
