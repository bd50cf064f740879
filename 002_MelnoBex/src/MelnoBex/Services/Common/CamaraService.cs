/*
 * Takes or picks photos and videos through the CrossMedia plugin, and turns a stored image into
 * Base64. Iniciar must run first. It initializes the plugin, asks for camera, storage-read and
 * storage-write permissions, and keeps each answer in a field. The two capture methods read those
 * fields and return null unless all three are Granted and the device supports the capture. The two
 * pick methods check only plugin support. Each capture or pick method returns null when its check
 * fails.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelnoBex.Services.Common
{
    public class CamaraService: ICamaraService
    {
        /// <summary>
        /// These stay at the enum's default value, not Granted, until Iniciar assigns them. A
        /// capture call made before Iniciar therefore returns null.
        /// </summary>
        PermissionStatus cameraOK;
        PermissionStatus storageReadOK;
        PermissionStatus storageWriteOK;
        private readonly IPermisosService _permisosService;

        public CamaraService()
        {
            _permisosService = DependencyService.Get<IPermisosService>();
        }

        public async Task Iniciar()
        {
            // Initilizamos el cross media
            await CrossMedia.Current.Initialize();
            // The three prompts run one after another. Each answer is stored even when denied, so
            // calling Iniciar again refreshes all three.
            cameraOK = await _permisosService.CheckAndRequestPermission<Permissions.Camera>();
            storageReadOK = await _permisosService.CheckAndRequestPermission<Permissions.StorageRead>();
            storageWriteOK = await _permisosService.CheckAndRequestPermission<Permissions.StorageWrite>();
        }

        /// <summary>
        /// Needs all three stored permissions to be Granted and a camera that supports photos. The
        /// photo is taken with the rear camera and named after a new GUID, so shots don't overwrite
        /// each other. It is stored in the IXVANORCamera directory, copied to the album, may be
        /// cropped, and uses medium size at quality 90.
        /// </summary>
        public async Task<MediaFile> CapturarFotoAsync()
        {
            // Verificamos si la camara esta disponible
            if (cameraOK == PermissionStatus.Granted && storageReadOK == PermissionStatus.Granted && storageWriteOK == PermissionStatus.Granted && CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                // Creamos un objeto de StoreCameraMedia y asignamos las propiedades necesarias
                var storeCameraMedia = new StoreCameraMediaOptions
                {
                    DefaultCamera = CameraDevice.Rear,
                    Directory = "IXVANORCamera",
                    Name = $"{Guid.NewGuid()}.jpg",
                    AllowCropping = true,
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 90,
                    SaveToAlbum = true
                };
                return await CrossMedia.Current.TakePhotoAsync(storeCameraMedia);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Picking from the gallery ignores the permissions stored by Iniciar and checks only
        /// plugin support. The chosen photo comes back at medium size and quality 90.
        /// </summary>
        public async Task<MediaFile> SeleccionarFotoAsync()
        {
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                var pickMediaOptions = new PickMediaOptions
                {
                    CompressionQuality = 90,
                    PhotoSize = PhotoSize.Medium
                };
                return await CrossMedia.Current.PickPhotoAsync(pickMediaOptions);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike photo capture, this does not check IsCameraAvailable. It checks only the three
        /// permissions and video support, and the recording is also saved to the album.
        /// </summary>
        public async Task<MediaFile> CapturarVideoAsync()
        {
            if (cameraOK == PermissionStatus.Granted && storageReadOK == PermissionStatus.Granted && storageWriteOK == PermissionStatus.Granted && CrossMedia.Current.IsTakeVideoSupported)
            {
                var storeVideoOptionsMedia = new StoreVideoOptions
                {
                    SaveToAlbum = true
                };
                return await CrossMedia.Current.TakeVideoAsync(storeVideoOptionsMedia);
            }
            else
            {
                return null;
            }
        }

        public async Task<MediaFile> SeleccionarVideoAsync()
        {
            if (CrossMedia.Current.IsPickVideoSupported)
            {
                return await CrossMedia.Current.PickVideoAsync();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the whole file into one byte array sized from the stream length and encodes it.
        /// Base64 needs four characters for every three bytes, so a 300,000-byte image gives a
        /// 400,000-character string. A path that does not exist makes the FileStream constructor
        /// throw.
        /// </summary>
        public async Task<string> ImagenToBase64Async(string path)
        {
            using FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] imagen = new byte[fileStream.Length];
            await fileStream.ReadAsync(imagen, 0, (int)fileStream.Length);
            return Convert.ToBase64String(imagen);
        }
    }
}
