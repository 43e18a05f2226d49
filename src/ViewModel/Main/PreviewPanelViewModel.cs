/*
 * Keeps a list of preview images and a preview type, tracks which image is selected, and turns
 * rotate requests into operations run by the shared manager. The selection command sets exactly
 * one image as selected. The rotate command acts on the selected image. Its enabled state follows
 * whether any image is selected, so the two commands share state only through each image's
 * IsSelected flag. Dispose releases every image in the list.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using RenvaRen.ViewModel.Main.PreviewArea;
using RenvaRen.Data.Operation;
using RenvaRen.Data.Photo;
using System.Windows;
using RenvaRen.Data;

namespace RenvaRen.ViewModel.Main
{
    internal class PreviewPanelViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// The list may contain null entries; the commands and Dispose skip them rather than fail.
        /// </summary>
        public List<PreviewImageViewModel> PreviewImages { get; }

        public ePreviewType PreviewType { get; }

        #endregion

        #region Commands

        private ICommand _imageSelectedCommand;
        public ICommand ImageSelectedCommand
        {
            // The command is built once on first access and cached. After it runs, only the
            // clicked image is selected; for example, clicking the second of three images leaves
            // the flags false, true, false. A parameter that is not a PreviewImageViewModel leaves
            // the selection unchanged.
            get { return _imageSelectedCommand ?? (_imageSelectedCommand = CreateCommand(sender =>
            {
                PreviewImageViewModel target = sender as PreviewImageViewModel;

                if (target == null)
                {
                    return;
                }

                foreach (var image in PreviewImages.Where(t => t != null))
                {
                    image.IsSelected = (target == image);
                }
            })); }
        }

        private ICommand _imageRotateCommand;
        public ICommand ImageRotateCommand
        {
            get
            {
                return _imageRotateCommand ?? (_imageRotateCommand = CreateCommand(args =>
                {
                    string rotateCommandName = args as string;

                    if (rotateCommandName == null)
                    {
                        return;
                    }

                    var selectedImage = (from t in PreviewImages where t != null where t.IsSelected select t).FirstOrDefault();

                    if (selectedImage == null)
                    {
                        return;
                    }

                    // Only the exact string "Right" rotates right; "Left" or any other string
                    // rotates left.
                    var order = (rotateCommandName == "Right" ? eRotateOrientation.Right : eRotateOrientation.Left);

                    // The rotation is applied to the image's PhotoData through the manager, not to
                    // the view model itself.
                    var rotateOperation = new RotateImageOperation(selectedImage.PhotoData, order);
                    RenvaRenManager.SharedManager().DoOperation(rotateOperation, false, false);
                }, args =>
                {
                    // Without a selected non-null image the command reports disabled, so bound
                    // buttons stay inactive until the user picks an image.
                    if (PreviewImages == null)
                    {
                        return false;
                    }

                    return (from t in PreviewImages where t != null select t).Any(t => t.IsSelected);
                })); 
            }
        }

        #endregion
        
        public PreviewPanelViewModel(List<PreviewImageViewModel> images, ePreviewType type)
        {
            this.PreviewImages = images;
            this.PreviewType = type;
        }

        internal void Dispose()
        {
            // A null or empty list makes Dispose a no-op.
            if (PreviewImages == null || !PreviewImages.Any())
            {
                return;
            }

            foreach (var image in PreviewImages)
            {
                image?.Dispose();
            }
        }

    }
}
