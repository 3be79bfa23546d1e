/* Stand-in for the depth camera and its measuring library, which can't be had here. Its
 * measurements are the lines of the text file named by STUB_VOLUME_BOXES, "length width height"
 * in millimetres, each returned once by vslbVolumeDepth_get_once_volume, volume = their product.
 * Creating the handle fails when that file can't be read; there is one camera, so Init fails while
 * another handle holds it (from its Init to its Fini). Layouts follow VolumeData.cs (a C# bool
 * is a 4-byte int). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int areaTh, thresh, minH, maxH, squareTh, depthModify, jamTh; } IVolumeDepthParameter;
typedef struct { double length, width, height; int is_single; double vol; int bStableVolume; } IVolumeBox;
typedef struct { double cx, cy, lx, ly, ra, ska; } VsRectangle;
typedef struct { char *data; int dataSize, width, height, type, autoDel; } VsImage;
typedef struct {
    char Uri[256], vender[256], name[256], cameraUserId[256];
    int usbVendorId, usbProductId, onlineState;
    char reserved[100];
} cameraOnlineType;
typedef int (*VslbCameraOnlineInfoCB)(cameraOnlineType *info);

typedef struct {
    char *path;
    long offset; /* where the next unread line starts */
    VslbCameraOnlineInfoCB onlineCB;
    IVolumeDepthParameter parameter;
    VsRectangle stdScale;
} Camera;

static Camera *holder; /* the handle that holds the one camera */

static void report_online(Camera *camera, int online)
{
    cameraOnlineType info;
    if (!camera->onlineCB)
        return;
    memset(&info, 0, sizeof info);
    strcpy(info.Uri, "stub-depth-camera");
    strcpy(info.vender, "stub");
    strcpy(info.name, "depth camera");
    strcpy(info.cameraUserId, "0");
    info.onlineState = online;
    camera->onlineCB(&info);
}

void *vslbVolumeDepthCreate(void)
{
    const char *path = getenv("STUB_VOLUME_BOXES");
    FILE *file = path ? fopen(path, "r") : NULL;
    Camera *camera;
    if (!file)
        return NULL;
    fclose(file);
    camera = calloc(1, sizeof *camera);
    camera->path = strdup(path);
    return camera;
}

int attachCameraOnlineStateCB(void *handle, VslbCameraOnlineInfoCB cb)
{
    ((Camera *)handle)->onlineCB = cb;
    return 0;
}

int vslbVolumeDepthInit(void *handle, IVolumeDepthParameter *parameter)
{
    Camera *camera = handle;
    if (holder && holder != camera)
        return -1;
    holder = camera;
    camera->parameter = *parameter;
    report_online(camera, 1);
    return 0;
}

/* Returns 1 with the next new line's box, 0 when no line is new. */
int vslbVolumeDepth_get_once_volume(void *handle, IVolumeBox *box)
{
    Camera *camera = handle;
    char line[256];
    double length, width, height;
    int found = 0;
    FILE *file = fopen(camera->path, "r");
    if (!file)
        return 0;
    fseek(file, camera->offset, SEEK_SET);
    while (!found && fgets(line, sizeof line, file)) {
        camera->offset = ftell(file);
        found = sscanf(line, "%lf %lf %lf", &length, &width, &height) == 3;
    }
    fclose(file);
    if (!found)
        return 0;
    memset(box, 0, sizeof *box);
    box->length = length;
    box->width = width;
    box->height = height;
    box->vol = length * width * height;
    box->is_single = 1;
    box->bStableVolume = 1;
    return 1;
}

int vslbVolumeDepthRun(void *handle, IVolumeBox *box, int *confidence, VsRectangle *effectiveArea,
                       VsRectangle *maxEffectiveArea, float rectRoiThr)
{
    int found = vslbVolumeDepth_get_once_volume(handle, box);
    *confidence = found ? 100 : 0;
    return found;
}

void vslbVolumeDepthSetStdScale(void *handle, VsRectangle *roiRect)
{
    ((Camera *)handle)->stdScale = *roiRect;
}

/* The stand-in has no depth image: the frame comes back empty. */
void vslbVolumeDepthGetFrame(void *handle, VsImage *image)
{
    memset(image, 0, sizeof *image);
}

int vslbVolumeDepthFini(void *handle)
{
    if (!handle)
        return -1;
    if (holder == handle)
        holder = NULL;
    report_online(handle, 0);
    return 0;
}

void vslbVolumeDepthDestroy(void *handle)
{
    Camera *camera = handle;
    free(camera->path);
    free(camera);
}
