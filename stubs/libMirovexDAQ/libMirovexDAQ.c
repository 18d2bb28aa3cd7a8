/*
 * Stand-in for libMirovexDAQ.so, the DAQ board's native driver (pulser/waveform generator, AFE,
 * DAQ programs and result capture) that AFE.cs and Pulser.cs call through DllImport. No hardware:
 * it keeps only the state the callers read back. DAQ programs are staged and "compiled" to a
 * handle and a frame count; a started program is done at once; the segments given to
 * SetCaptureData / RunSimulatedCapture are what GetDaqResult hands back, in order per result type;
 * modes, trigger settings, amplitude and LUTs are stored and read back; failures are logged for
 * GetLastDaqError and the error log. Status values are DaqSts (0 = DaqSts_Good).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define GOOD 0
#define NULL_POINTER 1
#define INVALID_SEGMENT_TYPE 2
#define LOOPS_TOO_DEEPLY_NESTED 35
#define UNMATCHED_LOOPS 36
#define NUM_RESULT_TYPES 7
#define LUT_ENTRIES 512
#define MAX_ERRORS 64
#define ERROR_STRING_SIZE 250
#define RESULT_BUFFER_SIZE (1u << 20)

/* Layouts of the C# structs (sequential, C# bool marshalled as a 4-byte int). */
typedef struct { uint16_t type; int waitForTrig; uint32_t start; int sync; uint32_t amplitude; uint32_t delay; int receive; } CommandHeader;
typedef struct { CommandHeader header; uint32_t count; int forever; uint32_t period; } BeginLoop;
typedef struct { void *pBaseAddress; uint32_t totalBufferSize; uint32_t size[NUM_RESULT_TYPES]; uint32_t offset[NUM_RESULT_TYPES]; } ResultsBuffers;
typedef struct {
    ResultsBuffers resultBuffers;
    uint32_t expectedFrameCount, resultsRequestedMask, frameNumber, resultsConsumedMask;
    uint32_t numSegmentsToRelease[NUM_RESULT_TYPES], releaseOffset[NUM_RESULT_TYPES];
    uint32_t resultsReadyMask, nextAvailableOffset[NUM_RESULT_TYPES];
    int moreSegmentsToCome, captureComplete;
} GetDaqResultControl;
typedef struct { uint32_t timeStamp; uint16_t frameNumber; uint8_t unused, programIndex; } ResultsHeader;
typedef struct { double sumOfSquaredVolts; uint32_t numSamples; } PowerResults;
typedef struct {
    uint32_t state, reason; int mipAmplitudeFound; float mipAmpPercent; uint32_t mipAmp, uncorrectedMipVolts, mipWidth;
    float nullSpacingMhz, nullsMhz[2], nullPeakMhz, validNullRangeMhz[2], validNullPeakRangeMhz[2];
    float coefficientA, unusedValue, coefficientAR2Value;
    uint32_t numMipAttempts, numMipHoldoffCycles, ejectCount, ejectAmp, ejectThresholdAmp, numEjectionThresholdAttempts;
    float coefficientB; uint32_t numOscilations, numRepRateAdjustments; float finalRepRate; int usedMoundHeight;
    uint32_t baselineSrToF, moundHeight; float overPowerFrequencyPower[2]; uint32_t minPrePingSrToFOffset, maxPrePingSrToFOffset;
    PowerResults totalPower, ejectPower;
} MipStatus;
typedef struct { int sts; uint32_t timeStamp; char description[ERROR_STRING_SIZE]; } ErrorLogEntry;

typedef struct { uint32_t type; ResultsHeader header; uint8_t *data; uint32_t length; int consumed; } Segment;

static ErrorLogEntry errorLog[MAX_ERRORS];
static uint32_t numErrors;
static char lastError[ERROR_STRING_SIZE];

static uint32_t stagedCommands, stagedPings, loopDepth, loopCounts[32], loopPings[32];
static uint32_t lastHandle, programFrames[256];
static uint32_t runningHandle, programStatus; /* DaqProgramStatus: 0 Idle, 1 Done */
static Segment *segments;
static uint32_t numSegments, framesRun;
static uint8_t resultBuffer[RESULT_BUFFER_SIZE];

static int outputState, trigArmed, trigContinuous, trigImmediate, wfgAnalog, legacyMode = 1, pmodD6;
static float amplitude;
static uint16_t transducerEqLut[LUT_ENTRIES], chirpLut[LUT_ENTRIES];
static float outputVoltageGainLut[LUT_ENTRIES];
static void *allocated;

static int fail(int sts, const char *what)
{
    snprintf(lastError, sizeof lastError, "%s (DaqSts %d)", what, sts);
    if (numErrors < MAX_ERRORS) {
        errorLog[numErrors].sts = sts;
        errorLog[numErrors].timeStamp = (uint32_t)time(NULL);
        snprintf(errorLog[numErrors].description, ERROR_STRING_SIZE, "%s", lastError);
        numErrors++;
    }
    return sts;
}

static int text(char *buffer, int maxSize, const char *value)
{
    if (buffer == NULL) return fail(NULL_POINTER, "null string buffer");
    snprintf(buffer, maxSize, "%s", value);
    return GOOD;
}

/* Versions, errors and messages */
int GetPulserVersion(char *version, int maxSize) { return text(version, maxSize, "WFG3,1.0.0"); }
int PrintFpgaVersion(char *version, int maxSize) { return text(version, maxSize, "RTOS Version 1.0.0.0\nFPGA Version 1.0.0\n"); }
int GetLastDaqError(char *errorString, int maxSize) { return text(errorString, maxSize, lastError); }
int PrintDaqErrorToString(int sts, char *errorString, int maxSize)
{
    char s[32];
    snprintf(s, sizeof s, "DaqSts %d", sts);
    return text(errorString, maxSize, s);
}
int DisplayMsgLog(int verbose) { printf("libMirovexDAQ: %u errors, last: %s\n", numErrors, lastError); return GOOD; }

/*
 * AFE declares GetVersion(StringBuilder, int) and Pulser GetVersion(out uint x 6) under the same
 * entry point; the second argument tells them apart (a buffer size, or a pointer).
 */
int GetVersion(void *a, void *b, uint32_t *rtosMajor, uint32_t *rtosMinor, uint32_t *rtosSub, uint32_t *rtosBuild)
{
    if ((uintptr_t)b < 0x10000) return text((char *)a, (int)(uintptr_t)b, "ANLG,1.0.0");
    *(uint32_t *)a = 20240101; *(uint32_t *)b = 120000;
    *rtosMajor = 1; *rtosMinor = 0; *rtosSub = 0; *rtosBuild = 0;
    return GOOD;
}

int TakeErrorLogSnapshot(uint32_t *numTotalEntries, uint32_t *currentRtosTime)
{
    *numTotalEntries = numErrors;
    *currentRtosTime = (uint32_t)time(NULL);
    return GOOD;
}
int GetErrorLogEntry(uint32_t index, ErrorLogEntry *entry)
{
    if (index >= numErrors) return fail(INVALID_SEGMENT_TYPE, "error log index out of range");
    *entry = errorLog[index];
    return GOOD;
}
int ClearErrorLog(void) { numErrors = 0; lastError[0] = 0; return GOOD; }

/* DAQ programs */
int ReleaseDaqPrograms(void) { stagedCommands = stagedPings = loopDepth = 0; return GOOD; }
int CreateNewDaqProgram(void *program)
{
    if (program == NULL) return fail(NULL_POINTER, "null DaqProgram");
    return ReleaseDaqPrograms();
}
int AddDaqPingCommand(CommandHeader cmd, uint32_t index) { stagedCommands++; stagedPings++; return GOOD; }
int AddDaqEjectCommand(CommandHeader cmd, uint32_t index) { stagedCommands++; return GOOD; }
int AddDaqNOPCommand(CommandHeader cmd, uint32_t index) { stagedCommands++; return GOOD; }
int AddDaqLoopCommand(BeginLoop cmd, uint32_t index)
{
    if (loopDepth == 32) return fail(LOOPS_TOO_DEEPLY_NESTED, "loops too deeply nested");
    loopCounts[loopDepth] = cmd.forever ? 1 : cmd.count;
    loopPings[loopDepth++] = stagedPings;
    stagedCommands++;
    return GOOD;
}
int AddDaqEndLoopCommand(CommandHeader cmd, uint32_t index)
{
    if (loopDepth == 0) return fail(UNMATCHED_LOOPS, "end loop without loop");
    loopDepth--;
    /* pings of the loop body run count times */
    stagedPings = loopPings[loopDepth] + (stagedPings - loopPings[loopDepth]) * loopCounts[loopDepth];
    stagedCommands++;
    return GOOD;
}
void DebugTraceStagedDaqProgram(void) { printf("libMirovexDAQ: %u commands staged, %u frames\n", stagedCommands, stagedPings); }
int DoToneBinary(uint32_t *programHandle, uint32_t *numberOfFrames)
{
    if (loopDepth != 0) return fail(UNMATCHED_LOOPS, "loop not closed");
    *programHandle = ++lastHandle;
    *numberOfFrames = programFrames[lastHandle % 256] = stagedPings;
    return GOOD;
}
int DisassembleProgram(uint32_t handle, char *listing, int maxSize)
{
    char s[64];
    if (handle == 0 || handle > lastHandle) return 1;
    snprintf(s, sizeof s, "program %u\nframes %u\n", handle, programFrames[handle % 256]);
    return text(listing, maxSize, s) == GOOD ? 0 : 1;
}
int SetFlybyCaptureWindowAdjustment(uint32_t programHandle, uint32_t captureCmdIndexTrigger, int adjustment) { return GOOD; }
int SetDaqDelays(uint32_t propagationDelay, uint32_t ampRampTime, uint32_t txDelay, uint32_t rxDelay) { return GOOD; }
int SetPulserVoltageLimits(uint32_t minScaledAmpsOut, uint32_t maxScaledAmpsOut) { return GOOD; }

/* Starting programs and their results */
static int start(uint32_t programHandle, ResultsBuffers *resultBuffers)
{
    uint32_t i;
    for (i = 0; i < numSegments; i++) free(segments[i].data);
    free(segments);
    segments = NULL;
    numSegments = framesRun = 0;
    memset(resultBuffers, 0, sizeof *resultBuffers);
    resultBuffers->pBaseAddress = resultBuffer;
    resultBuffers->totalBufferSize = RESULT_BUFFER_SIZE;
    for (i = 0; i < NUM_RESULT_TYPES; i++) {
        resultBuffers->size[i] = RESULT_BUFFER_SIZE / NUM_RESULT_TYPES;
        resultBuffers->offset[i] = i * (RESULT_BUFFER_SIZE / NUM_RESULT_TYPES);
    }
    runningHandle = programHandle;
    programStatus = 1;
    return GOOD;
}
int StartGivenDaqProgram(uint32_t programHandle, ResultsBuffers *resultBuffers, uint32_t timeoutInSeconds) { return start(programHandle, resultBuffers); }
int SimulateStartDaqProgram(uint32_t programHandle, int simulateAddressGeneration, ResultsBuffers *resultBuffers) { return start(programHandle, resultBuffers); }

/* A segment belongs to the frame being run; RunSimulatedCapture ends that frame. */
static int addSegment(uint32_t type, uint32_t timeStamp, const uint8_t *data, uint32_t length)
{
    Segment *s;
    if (type >= NUM_RESULT_TYPES) return fail(INVALID_SEGMENT_TYPE, "invalid capture result type");
    if (data == NULL && length != 0) return fail(NULL_POINTER, "null capture data");
    segments = realloc(segments, (numSegments + 1) * sizeof *segments);
    s = &segments[numSegments++];
    memset(s, 0, sizeof *s);
    s->type = type;
    s->header.timeStamp = timeStamp;
    s->header.frameNumber = (uint16_t)framesRun;
    s->header.programIndex = (uint8_t)runningHandle;
    s->length = length;
    s->data = malloc(length ? length : 1);
    if (length) memcpy(s->data, data, length);
    return GOOD;
}
int SetCaptureData(int captureType, uint32_t timeStamp, const uint8_t *data, uint32_t length) { return addSegment((uint32_t)captureType, timeStamp, data, length); }
int RunSimulatedCapture(int captureType, uint32_t timeStamp, const uint8_t *data, uint32_t length, int *captureComplete)
{
    int sts = addSegment((uint32_t)captureType, timeStamp, data, length);
    if (sts == GOOD) framesRun++;
    *captureComplete = runningHandle != 0 && runningHandle <= lastHandle && programFrames[runningHandle % 256] != 0
        && framesRun >= programFrames[runningHandle % 256];
    return sts;
}

int GetDaqResult(GetDaqResultControl *control, uint32_t timeoutInSeconds, uint32_t resultType, uint32_t *dataLength, void **data, ResultsHeader *header)
{
    uint32_t i;
    int more = 0, found = 0;
    if (resultType >= NUM_RESULT_TYPES) return fail(INVALID_SEGMENT_TYPE, "invalid result type");
    *dataLength = 0;
    *data = NULL;
    memset(header, 0, sizeof *header);
    for (i = 0; i < numSegments; i++) {
        if (segments[i].consumed) continue;
        if (!found && segments[i].type == resultType) {
            segments[i].consumed = found = 1;
            *dataLength = segments[i].length;
            *data = segments[i].data;
            *header = segments[i].header;
            control->resultsReadyMask |= 1u << resultType;
        } else {
            more = 1;
        }
    }
    control->moreSegmentsToCome = more;
    control->captureComplete = !more;
    return GOOD;
}
int ReleaseResults(uint32_t resultType, uint32_t offset, uint32_t numberOfSegmentsToRelease)
{
    return resultType < NUM_RESULT_TYPES ? GOOD : fail(INVALID_SEGMENT_TYPE, "invalid result type");
}

int GetDaqProgramStatus(uint32_t waitTimeout, uint32_t *pProgramHandle, uint32_t *pProgramStatus, int *pCaptureInProgress,
    uint32_t *pResultsReady, uint32_t *pCaptureError, int *pNumMissedSegments, MipStatus *pMipStatus, PowerResults *powerResults)
{
    uint32_t i;
    *pProgramHandle = runningHandle;
    *pProgramStatus = programStatus;
    *pCaptureInProgress = 0;
    *pResultsReady = 0;
    for (i = 0; i < numSegments; i++)
        if (!segments[i].consumed) *pResultsReady |= 1u << segments[i].type;
    *pCaptureError = 0;
    *pNumMissedSegments = 0;
    memset(pMipStatus, 0, sizeof *pMipStatus);
    memset(powerResults, 0, sizeof *powerResults);
    return GOOD;
}
int StopDaqProgram(uint32_t programHandle, uint32_t *pProgramStatus)
{
    *pProgramStatus = programStatus;
    programStatus = 0;
    return GOOD;
}

/* Board control, modes and triggers */
int InitDaq(void) { return ReleaseDaqPrograms(); }
/* AFE.InitializeAnalogFrontEnd reads a nonzero return as initialized. */
int InitializeAFE(void) { return 1; }
int EnablePMOD_D6(int state) { pmodD6 = state; return GOOD; }
int ResetPulser(int clearMemory) { programStatus = 0; if (clearMemory) ReleaseDaqPrograms(); return GOOD; }
int ClearInstrument(void) { programStatus = 0; return ReleaseDaqPrograms(); }
int SetOutput(int state) { outputState = state; return GOOD; }
int GetOutput(void) { return outputState; }
int ConfigureTrigger(int stateArmed, int modeContinuous, int sourceImmediate, int dataUninitialized)
{
    trigArmed = stateArmed; trigContinuous = modeContinuous; trigImmediate = sourceImmediate;
    return GOOD;
}
int TrigArm(int arm) { trigArmed = arm; return GOOD; }
int IsTrigArmed(void) { return trigArmed; }
int TrigMode(int continuous) { trigContinuous = continuous; return GOOD; }
int IsTrigModeContinuous(void) { return trigContinuous; }
int TrigSource(int immediate) { trigImmediate = immediate; return GOOD; }
int IsTrigSourceImmediate(void) { return trigImmediate; }
int SetAmplitudeVoltage(float value) { amplitude = value; return GOOD; }
float GetAmplitude(void) { return amplitude; }
int SetWfgMode(int analog) { wfgAnalog = analog; return GOOD; }
int GetWfgMode(int *isAnalog) { *isAnalog = wfgAnalog; return GOOD; }
int GetWfgLegacyMode(int *isLegacyMode) { *isLegacyMode = legacyMode; return GOOD; }
int DisableWfgLegacyMode(void) { legacyMode = 0; return GOOD; }
int AllocationTest(void **buffer, uint32_t size)
{
    uint32_t i;
    free(allocated);
    allocated = malloc(size * sizeof(int32_t));
    for (i = 0; i < size; i++) ((int32_t *)allocated)[i] = (int32_t)i;
    *buffer = allocated;
    return GOOD;
}

/* Look-up tables */
#define LUT(name, store, type) \
    int Download##name(const type *lut) { if (lut == NULL) return fail(NULL_POINTER, "null LUT"); memcpy(store, lut, sizeof store); return GOOD; } \
    int Upload##name(type *lut) { if (lut == NULL) return fail(NULL_POINTER, "null LUT"); memcpy(lut, store, sizeof store); return GOOD; }
LUT(TransducerEqLUT, transducerEqLut, uint16_t)
LUT(ChirpLUT, chirpLut, uint16_t)
LUT(OutputVoltageGainLUT, outputVoltageGainLut, float)
