/*
 * Plain stand-in of the native VCA engine (libvcawrapper.dll), which this project does not ship.
 * It holds only the functions EnhancerLibrary calls: a smart-search context that keeps the criteria
 * it is given. It analyses no video; CheckRule is not here because nothing calls it.
 */
#include <stdlib.h>
#include <string.h>

typedef struct { int x; int y; } LibvcaPoint2I;
typedef struct { int bEnable; int iSpeedLevel; int iNumberOfPeopleRunning; } SpeedOption;
typedef struct { const char *strCameraProject; int bIsOutToIn; unsigned short uiEnterDelay; unsigned short uiLeaveDelay; LibvcaPoint2I *ptPoints; int iPointsCount; } IntrusionCriteria;
typedef struct { const char *strCameraProject; int eDirection; LibvcaPoint2I *ptPoints; int iPointsCount; } LineCrossingCriteria;
typedef struct { const char *strCameraProject; unsigned short uiStayTime; LibvcaPoint2I *ptPoints; int iPointsCount; } LoiteringCriteria;
typedef struct { const char *strCameraProject; int MinActivityDuration; int ActivityMergeInterval; int Sensitivity; int EnableHumanDetection; int EnableVehicleDetection; LibvcaPoint2I *ptPoints; int iPointsCount; } MotionCriteria;

/* A checker's criteria with its own copy of the project and the points. */
typedef struct { char *project; LibvcaPoint2I *points; int count; } Kept;

typedef struct
{
    IntrusionCriteria intrusion; Kept intrusionKept;
    LineCrossingCriteria lineCrossing; Kept lineCrossingKept;
    LoiteringCriteria loitering; Kept loiteringKept;
    MotionCriteria motion; SpeedOption speed; Kept motionKept;
} Context;

static void Forget(Kept *kept)
{
    free(kept->project);
    free(kept->points);
    memset(kept, 0, sizeof *kept);
}

static int Keep(Context *ctx, Kept *kept, const char *project, const LibvcaPoint2I *points, int count)
{
    if (ctx == NULL || points == NULL || count <= 0)
        return 1;
    Forget(kept);
    kept->project = strdup(project ? project : "");
    kept->points = malloc(sizeof *points * count);
    memcpy(kept->points, points, sizeof *points * count);
    kept->count = count;
    return 0;
}

int LibvcaWrapper_SmartSearch_Initial(void **phContext)
{
    if (phContext == NULL)
        return 1;
    *phContext = calloc(1, sizeof(Context));
    return *phContext == NULL;
}

int LibvcaWrapper_SmartSearch_Release(void **phContext)
{
    Context *ctx;
    if (phContext == NULL || *phContext == NULL)
        return 1;
    ctx = *phContext;
    Forget(&ctx->intrusionKept);
    Forget(&ctx->lineCrossingKept);
    Forget(&ctx->loiteringKept);
    Forget(&ctx->motionKept);
    free(ctx);
    *phContext = NULL;
    return 0;
}

int LibvcaWrapper_SmartSearch_IntrusionCheckerSetCriteria(Context *ctx, IntrusionCriteria *criteria)
{
    if (Keep(ctx, &ctx->intrusionKept, criteria->strCameraProject, criteria->ptPoints, criteria->iPointsCount))
        return 1;
    ctx->intrusion = *criteria;
    ctx->intrusion.strCameraProject = ctx->intrusionKept.project;
    ctx->intrusion.ptPoints = ctx->intrusionKept.points;
    return 0;
}

int LibvcaWrapper_SmartSearch_LineCrossingCheckerSetCriteria(Context *ctx, LineCrossingCriteria *criteria)
{
    if (Keep(ctx, &ctx->lineCrossingKept, criteria->strCameraProject, criteria->ptPoints, criteria->iPointsCount))
        return 1;
    ctx->lineCrossing = *criteria;
    ctx->lineCrossing.strCameraProject = ctx->lineCrossingKept.project;
    ctx->lineCrossing.ptPoints = ctx->lineCrossingKept.points;
    return 0;
}

int LibvcaWrapper_SmartSearch_LoiteringCheckerSetCriteria(Context *ctx, LoiteringCriteria *criteria)
{
    if (Keep(ctx, &ctx->loiteringKept, criteria->strCameraProject, criteria->ptPoints, criteria->iPointsCount))
        return 1;
    ctx->loitering = *criteria;
    ctx->loitering.strCameraProject = ctx->loiteringKept.project;
    ctx->loitering.ptPoints = ctx->loiteringKept.points;
    return 0;
}

int LibvcaWrapper_SmartSearch_SmartMotionCheckerSetCriteria(Context *ctx, MotionCriteria *criteria, SpeedOption *speedOption)
{
    if (Keep(ctx, &ctx->motionKept, criteria->strCameraProject, criteria->ptPoints, criteria->iPointsCount))
        return 1;
    ctx->motion = *criteria;
    ctx->motion.strCameraProject = ctx->motionKept.project;
    ctx->motion.ptPoints = ctx->motionKept.points;
    ctx->speed = *speedOption;
    return 0;
}
